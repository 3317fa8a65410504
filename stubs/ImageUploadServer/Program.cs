// Stand-in for the shop's image upload API, which can't be had here. Start it with
// --urls http://127.0.0.1:5000 --apikey KEY --store DIR; uploaded images are kept in DIR.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string apikey = app.Configuration["apikey"];
string store = Directory.CreateDirectory(app.Configuration["store"]).FullName;

// Only the file name is used, so that a name can't point outside the store.
string StoredPath(string name) => Path.Combine(store, Path.GetFileName(name));

// "true" also answers the program's key check, which asks for api.test.
app.MapPost("/api/imageupload/exist", async (HttpRequest request) =>
{
    if (request.Headers["apikey"] != apikey)
    {
        return "Unknown API key";
    }

    string name = (await request.ReadFormAsync())["filename"];
    return name == "api.test" || File.Exists(StoredPath(name)) ? "true" : "false";
});

app.MapPost("/api/imageupload/upload", async (HttpRequest request) =>
{
    if (request.Headers["apikey"] != apikey)
    {
        return Results.Unauthorized();
    }

    IFormFile file = (await request.ReadFormAsync()).Files["file"];
    using (var stream = File.Create(StoredPath(file.FileName)))
    {
        await file.CopyToAsync(stream);
    }

    return Results.Text("true");
});

app.Run();
