using EPiServer.Shell.Web;
using System.Web.Mvc;

namespace EPiServer.Business.Commerce.UI.MasterPages
{
    /// <summary>
    /// Master page for settings administration pages.
    /// </summary>
    public partial class CommerceSettings : System.Web.UI.MasterPage
    {
        #region ASP.NET MVC Helpers

        /// <summary>
        /// Builds a standalone MVC ViewPage so the Html, Ajax and Url helpers work when the content
        /// page is a Web Forms page. Its context starts with empty view data and temp data.
        /// </summary>
        private ViewPage CreateViewPage()
        {
            ViewPage viewPage = new ViewPage();
            var requestContext = this.Context.GetRequestContext();
            viewPage.Url = new UrlHelper(requestContext);
            ViewContext viewContext = new ViewContext();
            viewContext.HttpContext = requestContext.HttpContext;
            viewContext.TempData = new TempDataDictionary();
            viewContext.ViewData = new ViewDataDictionary();
            viewPage.ViewContext = viewContext;
            viewPage.Html = new HtmlHelper<object>(viewContext, viewPage);
            viewPage.Ajax = new AjaxHelper<object>(viewContext, viewPage);
            return viewPage;
        }

        public AjaxHelper Ajax
        {
            get
            {
                return ViewPage.Ajax;
            }
        }

        public HtmlHelper Html
        {
            get
            {
                return ViewPage.Html;
            }
        }

        /// <summary>
        /// Null when the page is not an MVC view, because the built view data is empty.
        /// </summary>
        public object Model
        {
            get
            {
                return ViewData.Model;
            }
        }

        public TempDataDictionary TempData
        {
            get
            {
                return ViewPage.TempData;
            }
        }

        public UrlHelper Url
        {
            get
            {
                return ViewPage.Url;
            }
        }

        public ViewContext ViewContext
        {
            get
            {
                return ViewPage.ViewContext;
            }
        }

        public ViewDataDictionary ViewData
        {
            get
            {
                return ViewPage.ViewData;
            }
        }

        /// <summary>
        /// Reuses the content page when it is itself an MVC ViewPage, so its view data and model
        /// are visible. Otherwise one is built. Either way it is resolved once per master instance.
        /// </summary>
        private ViewPage ViewPage
        {
            get
            {
                if (_viewPage == null)
                {
                    _viewPage = (this.Page as ViewPage);
                    if (_viewPage == null)
                    {
                        _viewPage = CreateViewPage();
                    }
                }
                return _viewPage;
            }
        }

        public System.Web.UI.HtmlTextWriter Writer
        {
            get
            {
                return ViewPage.Writer;
            }
        }

        private ViewPage _viewPage;
        #endregion
    }
}
