namespace Jalsaria.WebBrowser
{
}
