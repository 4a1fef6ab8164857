// Stand-in for the check-in API behind AppConstants.CheckInURL: POST /users/{user}/actions on the
// loopback prefix given as its argument, say http://127.0.0.1:5080/.
using System;
using System.IO;
using System.Net;
using System.Web;

namespace FendaRex.LanvaLio
{
    public static class CheckInApi
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath.Split('/');
                if (context.Request.Headers["Authorization"]?.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) != true)
                    context.Response.StatusCode = 401;
                else
                {
                    var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    Console.WriteLine("{0}: {1} latitude {2} longitude {3}", Uri.UnescapeDataString(path[2]),
                        form["name"], form["metadata.latitude"], form["metadata.longitude"]);
                    context.Response.StatusCode = 201;
                }
                context.Response.Close();
            }
        }
    }
}
