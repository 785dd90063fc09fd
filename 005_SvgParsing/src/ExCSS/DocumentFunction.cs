/*
 * Four document-function kinds, numbered implicitly zero through three by order.
 */
namespace ExCSS{
    public enum DocumentFunction
    {
        Url,
        UrlPrefix,
        Domain,
        RegExp
    }
}
