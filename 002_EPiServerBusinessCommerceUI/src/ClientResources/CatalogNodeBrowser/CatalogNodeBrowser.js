// Opens the catalog node browser and writes the node it hands back into the name and code boxes.
var CatalogNodeBrowserBoxes = null;

function BrowserButtonClick(nodeCode, nameBoxId, codeBoxId) {
    CatalogNodeBrowserBoxes = { name: nameBoxId, code: codeBoxId };
    window.open('/Edit/CatalogNodeBrowser/CatalogNodeBrowser.aspx?nodeCode=' + encodeURIComponent(nodeCode), 'CatalogNodeBrowser', 'width=420,height=560,scrollbars=yes');
}

function CatalogNodeBrowserClosed(name, code) {
    document.getElementById(CatalogNodeBrowserBoxes.name).value = name;
    document.getElementById(CatalogNodeBrowserBoxes.code).value = code;
}
