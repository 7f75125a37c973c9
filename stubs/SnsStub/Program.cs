// Stand-in for Amazon SNS: answers the Publish action of the query protocol, appends each SMS as
// "number<TAB>text" to the outbox file (--outbox), and replies a PublishResponse with a new MessageId.
var app = WebApplication.Create(args);
var outbox = app.Configuration["outbox"]!;

app.MapPost("/", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["Action"] != "Publish")
    {
        return Results.BadRequest();
    }

    File.AppendAllText(outbox, $"{form["PhoneNumber"]}\t{form["Message"]}\n");
    return Results.Text(
        "<PublishResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\">" +
        $"<PublishResult><MessageId>{Guid.NewGuid()}</MessageId></PublishResult>" +
        $"<ResponseMetadata><RequestId>{Guid.NewGuid()}</RequestId></ResponseMetadata></PublishResponse>",
        "text/xml");
});

app.Run();
