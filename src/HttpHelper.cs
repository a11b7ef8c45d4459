/*
 * Helpers for HttpListener requests: one reads the whole request body as a string, and one writes
 * an object as a UTF-8 JSON response with status 200.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace ET.Server
{
    [FriendOf(typeof (RouterComponent))]
    public static class HttpHelper
    {
        public static async ETTask<string> GetBodyParameter(HttpListenerContext context)
        {
            // StreamReader uses its default encoding detection, which is UTF-8 unless a byte-order
            // mark says otherwise.
            return await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        }

        public static void Response(HttpListenerContext context, object response)
        {
            byte[] buffer = response.ToJson().ToUtf8();
            context.Response.StatusCode = (int)HttpStatusCode.OK;
            context.Response.ContentEncoding = Encoding.UTF8;
            // The length comes from the encoded byte count, not the string length, so multi-byte
            // characters are counted correctly. HttpListener requires it to be set before the
            // output stream is written.
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
        }
    }
}
