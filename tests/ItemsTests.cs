/*
 * Drives the example host's ItemsController end to end. The class fixture starts one app, and so
 * one in-memory database, for all tests in the class. xUnit builds a new ItemsTests for each test,
 * so the constructor and InitializeAsync run again and each test gets a fresh client that already
 * carries an antiforgery token. The helpers build JSON and multipart bodies and unwrap the
 * answer's content. Each test makes its own items and file names, so tests don't depend on what
 * others left behind. FlexObjectTests calls FlexObject directly, without HTTP, to check how a
 * string template is filled in.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WindnTrees.Abstraction.Core.Results;
using Xunit;

// Runs the example app in process and calls its ItemsController over HTTP, as a client would.
public class ItemsTests : IClassFixture<WebApplicationFactory<Program>>, IAsyncLifetime
{
    /// <summary>
    /// Kept so one test can make a second client that never fetched a token.
    /// </summary>
    readonly WebApplicationFactory<Program> factory;
    /// <summary>
    /// A client from WebApplicationFactory keeps cookies, so the antiforgery cookie set by /token
    /// goes back with each later request.
    /// </summary>
    readonly HttpClient client;

    public ItemsTests(WebApplicationFactory<Program> factory)
    {
        this.factory = factory;
        client = factory.CreateClient();
    }

    public async Task InitializeAsync()
    {
        // Runs before each test. The header stays on every request this client sends, matching the
        // cookie token stored by the same call.
        client.DefaultRequestHeaders.Add("RequestVerificationToken", await client.GetStringAsync("/token"));
    }

    public Task DisposeAsync() => Task.CompletedTask;

    async Task<JObject> Send(HttpMethod method, string action, HttpContent content = null)
    {
        // action is appended to /Items/, so "Read/5" becomes /Items/Read/5.
        var response = await client.SendAsync(new HttpRequestMessage(method, "/Items/" + action) { Content = content });
        // The controller answers 200 even for validation and upload errors. Those are reported in
        // the body's errors instead.
        Assert.Equal(200, (int)response.StatusCode);
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    Task<JObject> Post(string action, object body) => Send(HttpMethod.Post, action, Json(body));

    static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

    /// <summary>
    /// For an id with no item, content is JSON null and the status is still 200, as the delete test
    /// relies on.
    /// </summary>
    async Task<JToken> Read(object id) => (await Send(HttpMethod.Get, "Read/" + id))["content"];

    async Task<JToken> CreateItem(string name) => (await Post("Create", new { Name = name }))["content"];

    /// <summary>
    /// Text fields come first, then one file part named file, holding length zero bytes. The length
    /// alone drives the size-limit test.
    /// </summary>
    static MultipartFormDataContent Form(string fileName, int length, params (string name, string value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var field in fields)
            form.Add(new StringContent(field.value), field.name);
        form.Add(new ByteArrayContent(new byte[length]), "file", fileName);
        return form;
    }

    /// <summary>
    /// A Guid makes every file name unique, so a file left in the upload folder by another test or
    /// an earlier run can't make Uploaded true.
    /// </summary>
    static string NewFileName(string extension) => Guid.NewGuid() + extension;

    /// <summary>
    /// Looks for the file under the exact name the client sent, so these tests expect uploads to be
    /// stored under that name.
    /// </summary>
    static bool Uploaded(string fileName) => File.Exists(Path.Combine(ItemsController.UploadFolder, fileName));

    async Task AssertSavedWithFile(JToken id, string name, string fileName)
    {
        Assert.True(Uploaded(fileName));
        var read = await Read(id);
        Assert.Equal(name, (string)read["Name"]);
        Assert.Equal(fileName, (string)read["Image"]);
    }

    [Fact]
    public async Task Create_saves_the_item()
    {
        var created = await CreateItem("created");
        // The item was posted without an Id, so a positive Id shows one was generated when it was
        // saved.
        Assert.True((int)created["Id"] > 0);
        Assert.Equal("created", (string)(await Read(created["Id"]))["Name"]);
    }

    [Fact]
    public async Task Read_answers_the_item_with_that_id()
    {
        var created = await CreateItem("read");
        var read = await Read(created["Id"]);
        Assert.Equal((int)created["Id"], (int)read["Id"]);
        Assert.Equal("read", (string)read["Name"]);
    }

    [Fact]
    public async Task Update_saves_the_change()
    {
        var created = await CreateItem("before");
        // Only Id and Name are posted. Update replaces the whole row, so Image reads back as null.
        var updated = (await Post("Update", new { Id = (int)created["Id"], Name = "after" }))["content"];
        Assert.Equal("after", (string)updated["Name"]);
        Assert.Equal("after", (string)(await Read(created["Id"]))["Name"]);
    }

    [Fact]
    public async Task Delete_removes_the_item()
    {
        var created = await CreateItem("deleted");
        // The created item is posted back as it was read, with its Id, as the body of Delete.
        var result = await Post("Delete", created);
        Assert.Null(result["errors"].ToObject<object>());
        Assert.Equal(JTokenType.Null, (await Read(created["Id"])).Type);
    }

    [Fact]
    public async Task List_answers_the_items_and_their_total()
    {
        await CreateItem("listed");
        // The shared database also holds items from other tests, so the check looks for this item
        // with Contains and compares total with the answer's own count instead of a fixed number.
        var result = await Post("List", new { key = "" });
        var contents = (JArray)result["contents"];
        Assert.Contains(contents, item => (string)item["Name"] == "listed");
        Assert.Equal(contents.Count, (int)result["total"]);
    }

    [Fact]
    public async Task Upload_saves_the_file_and_names_it_on_the_record()
    {
        var created = await CreateItem("with image");
        var fileName = NewFileName(".png");
        // The key field names the record whose Image receives the file name. The answer's content
        // is that file name.
        var result = await Send(HttpMethod.Post, "Upload", Form(fileName, 10, ("key", created["Id"].ToString())));
        Assert.Equal(fileName, (string)result["content"]);
        await AssertSavedWithFile(created["Id"], "with image", fileName);
    }

    [Fact]
    public async Task CreateFileContent_saves_the_item_with_its_file()
    {
        var fileName = NewFileName(".jpg");
        // The form has no Id field, so the bound Item is new and is created along with its file.
        var created = (await Send(HttpMethod.Post, "CreateFileContent", Form(fileName, 10, ("Name", "form"))))["content"];
        await AssertSavedWithFile(created["Id"], "form", fileName);
    }

    [Fact]
    public async Task UpdateFileContent_saves_the_change_with_its_file()
    {
        var created = await CreateItem("old form");
        var fileName = NewFileName(".png");
        await Send(HttpMethod.Post, "UpdateFileContent", Form(fileName, 10, ("Id", created["Id"].ToString()), ("Name", "new form")));
        await AssertSavedWithFile(created["Id"], "new form", fileName);
    }

    [Fact]
    public async Task ReadFlex_answers_the_flex_items_of_the_item()
    {
        var created = await CreateItem("flexed");
        // With GetFlex's parts, an item with Id 5 named flexed answers items 5, "flexed", "item",
        // and so on. Item 10 is its Name.
        var items = (await Send(HttpMethod.Get, "ReadFlex/" + created["Id"]))["content"]["items"];
        Assert.Equal((int)created["Id"], (int)items[0]);
        Assert.Equal("flexed", (string)items[1]);
        Assert.Equal("item", (string)items[2]);
        Assert.Equal("flexed", (string)items[10]);
    }

    [Fact]
    public async Task ListFlex_answers_a_header_and_one_flex_item_a_record()
    {
        var created = await CreateItem("flex listed");
        var result = await Send(HttpMethod.Get, "ListFlex");
        var items = (JArray)result["content"]["items"];
        Assert.Equal("object", (string)items[3]);
        // The list starts with the ten header entries from GetFlex, then holds one flex object for
        // each record. With a total of 4 that makes 14 entries.
        Assert.Equal(10 + (int)result["total"], items.Count);
        // Each entry after the header has its own items, and the first of those is the record's
        // Id.
        Assert.Contains(items.Skip(10), item => (int)item["items"][0] == (int)created["Id"]);
    }

    [Fact]
    public async Task Invalid_content_answers_the_model_state_errors()
    {
        // An empty object leaves Name unset, so Required fails and no item is created.
        var result = await Post("Create", new { });
        Assert.Equal("Name", (string)result["errors"][0]["field"]);
        Assert.Equal("The Name field is required.", (string)result["errors"][0]["defaultMessage"]);

        var rejected = NewFileName(".png");
        // A multipart form without Name must fail the same way. The file is not written, so
        // validation runs before the file is saved.
        result = await Send(HttpMethod.Post, "CreateFileContent", Form(rejected, 10));
        Assert.Equal(JTokenType.Null, result["content"].Type);
        Assert.Equal("Name", (string)result["errors"][0]["field"]);
        Assert.False(Uploaded(rejected));
    }

    [Fact]
    public async Task A_post_without_the_antiforgery_token_is_refused()
    {
        // A fresh client has neither the token header nor the cookie, and the post is expected to
        // answer 400.
        var response = await factory.CreateClient().PostAsync("/Items/Create", Json(new { Name = "no token" }));
        Assert.Equal(400, (int)response.StatusCode);
    }

    [Fact]
    public async Task Upload_keeps_to_the_size_and_extension_limits()
    {
        var created = await CreateItem("limits");
        var tooLarge = NewFileName(".png");
        // One byte more than 1 MiB, at 1,048,577 bytes, is refused, and the file never reaches the
        // folder.
        var result = await Send(HttpMethod.Post, "Upload", Form(tooLarge, 1024 * 1024 + 1, ("key", created["Id"].ToString())));
        Assert.Equal(tooLarge + " file size exceeded limit.", (string)result["errors"][0]["defaultMessage"]);
        Assert.False(Uploaded(tooLarge));

        var text = NewFileName(".txt");
        result = await Send(HttpMethod.Post, "Upload", Form(text, 10, ("key", created["Id"].ToString())));
        Assert.False(Uploaded(text));
        Assert.Equal(text + " file extension is not allowed.", (string)result["errors"][0]["defaultMessage"]);

        var upperCase = NewFileName(".PNG");
        // Only the case differs from an allowed .png, and the upload succeeds, so the extension
        // check ignores case.
        result = await Send(HttpMethod.Post, "Upload", Form(upperCase, 10, ("key", created["Id"].ToString())));
        Assert.Equal(upperCase, (string)result["content"]);
    }

    [Fact]
    public async Task ReadFlex_of_an_unknown_id_answers_an_error()
    {
        // No item is expected to have this Id. The answer is still 200, with the failure in
        // errors.
        var result = await Send(HttpMethod.Get, "ReadFlex/999999");
        Assert.NotEmpty(result["errors"]);
    }
}

public class FlexObjectTests
{
    public class Page
    {
        /// <summary>
        /// With context path /app, cp_ becomes /app, and a10_ and a11_ take the values of parts 10
        /// and 11, Id 7 and Name seven, giving /app/items/7/seven.
        /// </summary>
        public String Link = "cp_/items/a10_/a11_";
        public int Id = 7;
        public String Name = "seven";

        public String GetFlex() => "key,fieldLink,html-output,nullable,,,,,,,Id,Name";
    }

    [Fact]
    public void A_string_output_fills_in_the_context_path_and_the_parts_values()
    {
        var flex = FlexObject.constructFlexObject(new Page(), "/app");
        // The only item is the filled-in Link string.
        Assert.Equal(new object[] { "/app/items/7/seven" }, flex.GetItems());
    }
}
