// Stand-in for the IP.Translator translation service (a neural MT engine behind a Web API and a named
// pipe), which can't be had here. It speaks the same envelope protocol over HTTP on a loopback address
// and over the named pipe, and answers each request from its input: no MT engine, see StandInTranslator.
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IPTranslator.Contracts.Envelope;
using IPTranslator.Contracts.GeneralModels;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NLP.Common.Models;

var configuration = NLP.Utils.ConfigurationExtensions.Build();
var url = configuration["TranslatorService:Url"] ?? "http://127.0.0.1:5080/";
var pipeName = configuration["TranslatorService:PipeName"] ?? "IPTranslator.Service.TrayIconApp-2";
var models = configuration.GetSection("TranslatorService:Models").GetChildren()
    .Select(m => new ModelInfo(m["Name"], m["SourceLanguage"], m["TargetLanguage"])).ToList();
var translator = new TranslatorService.StandInTranslator(models);

string Answer(string json)
{
    Response response;
    try
    {
        response = translator.Handle(JsonConvert.DeserializeObject<Request>(json));
    }
    catch (Exception ex)
    {
        response = new Response { Code = IPTranslator.Contracts.ResponseCode.Error, Message = ex.Message };
    }
    return JsonConvert.SerializeObject(response);
}

async Task ServeHttp()
{
    var listener = new HttpListener();
    listener.Prefixes.Add(url);
    listener.Start();
    while (true)
    {
        var context = await listener.GetContextAsync();
        _ = Task.Run(async () =>
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var body = Encoding.UTF8.GetBytes(Answer(await reader.ReadToEndAsync()));
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
    }
}

async Task ServePipe()
{
    while (true)
    {
        var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        await server.WaitForConnectionAsync();
        _ = Task.Run(async () =>
        {
            using (server)
            {
                var request = await BinaryMessageHelper.ReadMessageAsync(server, default);
                await BinaryMessageHelper.WriteMessageAsync(server, Answer(request), default);
            }
        });
    }
}

Console.WriteLine($"Stand-in translator service on {url} and pipe {pipeName}, models: {string.Join(", ", models.Select(m => m.Name))}");
await Task.WhenAll(ServeHttp(), ServePipe());
