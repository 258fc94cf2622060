// Stand-in for the FullPoints portal (a remote service, not reachable here): a small HTTP server on
// 127.0.0.1 that takes POST {UrlBase}/{custom action}?api-version=1.0 with "Authorization: Bearer <token>".
// A wrong token is refused; otherwise the reply names the action and counts the XML that it received:
//   <Resposta><Sucesso>true</Sucesso><Acao>{custom action}</Acao><Itens>{child elements}</Itens></Resposta>
// and, when the token is wrong or the body is not XML,
//   <Resposta><Sucesso>false</Sucesso><Mensagem>{reason}</Mensagem></Resposta>
// Usage: FullPoints <token> [port]
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;

var token = args.Length > 0 ? args[0] : throw new ArgumentException("usage: FullPoints <token> [port]");
var port = args.Length > 1 ? int.Parse(args[1]) : 9191;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"FullPoints stand-in listening on http://127.0.0.1:{port}/api/ExecuteCustomAction/ExecuteAction");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    int status;
    string reply;
    if (request.HttpMethod != "POST" || request.QueryString["api-version"] != "1.0")
    {
        (status, reply) = (404, Failure($"Recurso não encontrado: {request.HttpMethod} {request.Url.PathAndQuery}"));
    }
    else if (request.Headers["Authorization"] != $"Bearer {token}")
    {
        (status, reply) = (401, Failure("Token de acesso recusado."));
    }
    else
    {
        var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        try
        {
            var xml = XElement.Parse(body);
            (status, reply) = (200, $"<Resposta><Sucesso>true</Sucesso><Acao>{request.Url.Segments.Last()}</Acao><Itens>{xml.Elements().Count()}</Itens></Resposta>");
        }
        catch (Exception e)
        {
            (status, reply) = (400, Failure($"O conteúdo não é XML: {e.Message}"));
        }
    }
    var bytes = Encoding.UTF8.GetBytes(reply);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

static string Failure(string reason) => $"<Resposta><Sucesso>false</Sucesso><Mensagem>{SecurityElement.Escape(reason)}</Mensagem></Resposta>";
