// Stand-in for the online licence server that valdaDor.Shared.LicenseManager calls. It keeps no users
// and no licences and refuses every sign-in: POST /auth/v1/token is answered 400 with an error in JSON,
// any other request 401. It listens on 127.0.0.1 only, on the port given (default 54321).
using System;
using System.Net;
using System.Text;
using System.Threading;

public static class LicenseServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 54321;
        Start(port);
        Console.WriteLine($"Servidor de licencias (sustituto) en http://127.0.0.1:{port} - Ctrl+C para detener.");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        listener.BeginGetContext(Answer, listener);
        return listener;
    }

    static void Answer(IAsyncResult request)
    {
        var listener = (HttpListener)request.AsyncState;
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(request);
        }
        catch (Exception)
        {
            return; // detenido
        }
        listener.BeginGetContext(Answer, listener);

        bool signIn = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/auth/v1/token";
        byte[] body = Encoding.UTF8.GetBytes(signIn
            ? "{\"error\":\"invalid_grant\",\"error_description\":\"Invalid login credentials\"}"
            : "{\"message\":\"No autorizado\"}");
        context.Response.StatusCode = signIn ? 400 : 401;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
