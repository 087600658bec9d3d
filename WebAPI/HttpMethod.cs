/*
 * Verbs for HttpCommon.HttpPostAsync, which sends each member's name as the request method.
 */
namespace WebAPI
{
    public enum HttpMethod
    {
        POST = 0,
        DELETE,
        PUT,
    }
}
