<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/MasterPages/CommerceAdminUI.Master" Inherits="EPiServer.Business.Commerce.UI.Edit.CatalogPageProvider" %>
