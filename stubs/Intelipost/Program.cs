// Stand-in for the Intelipost shipping API (a remote service, not reachable here): a small HTTP
// server on 127.0.0.1 answering the calls that EvteBex makes, from what it receives.
//   POST .../shipment_order/multi/ready_for_shipment/with_date and .../shipped/with_date:
//        a JSON array of {order_number, event_date}; status OK, or ERROR with messages[].text.
//   GET  .../shipment_order/get_label/{order}/{volume}: content.label_url, where a PDF label made
//        for that order and volume is downloaded.
// Every call but the label download needs the header api-key with the key that it was started with.
// Usage: Intelipost <api key> [port]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

var key = args.Length > 0 ? args[0] : throw new ArgumentException("usage: Intelipost <api key> [port]");
var port = args.Length > 1 ? int.Parse(args[1]) : 8089;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Intelipost stand-in listening on http://127.0.0.1:{port}/api/v1/");

while (true)
{
    var context = listener.GetContext();
    try
    {
        Answer(context);
    }
    catch (Exception e)
    {
        Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
    }
}

void Answer(HttpListenerContext context)
{
    var path = context.Request.Url.AbsolutePath;
    var label = Regex.Match(path, @"/labels/([^/]+)/([^/]+)\.pdf$");
    if (label.Success)
    {
        Reply(context, 200, "application/pdf", Pdf($"Pedido {Uri.UnescapeDataString(label.Groups[1].Value)} - Volume {Uri.UnescapeDataString(label.Groups[2].Value)}"));
        return;
    }
    if (context.Request.Headers["api-key"] != key)
    {
        Json(context, 401, Error("api-key inválida.", "authorization.invalid"));
        return;
    }
    var getLabel = Regex.Match(path, @"/shipment_order/get_label/([^/]+)/([^/]+)$");
    if (getLabel.Success && context.Request.HttpMethod == "GET")
    {
        // The label is never stored; it is drawn on request from the order and volume in the URL,
        // so any order number gets a label, unlike the real service, which has labels only for its
        // own shipment orders.
        var url = $"http://127.0.0.1:{port}/labels/{getLabel.Groups[1].Value}/{getLabel.Groups[2].Value}.pdf";
        Json(context, 200, new { status = "OK", messages = Array.Empty<object>(), content = new { order_number = Uri.UnescapeDataString(getLabel.Groups[1].Value), shipment_order_volume_number = Uri.UnescapeDataString(getLabel.Groups[2].Value), label_url = url } });
        return;
    }
    if (Regex.IsMatch(path, @"/shipment_order/multi/(ready_for_shipment|shipped)/with_date$") && context.Request.HttpMethod == "POST")
    {
        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
        List<Dictionary<string, string>> events;
        try
        {
            events = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(body);
        }
        catch (JsonException)
        {
            Json(context, 400, Error("O corpo não é uma lista JSON de eventos.", "request.invalid"));
            return;
        }
        // Each event is only checked for an order_number and a date that parses; no order is
        // looked up or changed, whereas the real service updates the status of its own shipment
        // orders.
        foreach (var shipment in events)
        {
            if (string.IsNullOrWhiteSpace(shipment.GetValueOrDefault("order_number")))
            {
                Json(context, 400, Error("order_number é obrigatório.", "order_number.required"));
                return;
            }
            if (!DateTime.TryParse(shipment.GetValueOrDefault("event_date"), out _))
            {
                Json(context, 400, Error($"event_date '{shipment.GetValueOrDefault("event_date")}' não é uma data.", "event_date.invalid"));
                return;
            }
        }
        Json(context, 200, new { status = "OK", messages = Array.Empty<object>() });
        return;
    }
    Json(context, 404, Error($"Recurso não encontrado: {context.Request.HttpMethod} {path}", "resource.not_found"));
}

object Error(string text, string errorKey) => new { status = "ERROR", messages = new[] { new { type = "ERROR", text, key = errorKey } } };

void Json(HttpListenerContext context, int status, object value) => Reply(context, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(value));

void Reply(HttpListenerContext context, int status, string type, byte[] body)
{
    context.Response.StatusCode = status;
    context.Response.ContentType = type;
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}

// A one-page PDF with one line of text.
byte[] Pdf(string text)
{
    var content = $"BT /F1 18 Tf 40 100 Td ({text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET";
    var objects = new[]
    {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 400 200] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
        $"<< /Length {Encoding.Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
    };
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
        offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
        pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
    }
    var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
    pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
    foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
    pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.Latin1.GetBytes(pdf.ToString());
}
