namespace System.Web.Services
{
}
