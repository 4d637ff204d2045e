// The example host: runs the library's controllers on one entity, Item, kept in an in-memory database.
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.EntityFrameworkCore;
using WindnTrees.Abstraction.Core.Controllers;
using WindnTrees.CRUDS.Repository.Core;

var builder = WebApplication.CreateBuilder(args);
// MVC reads request bodies and writes answers with Newtonsoft.Json instead of System.Text.Json,
// and the tests parse those answers with Newtonsoft's JObject.
builder.Services.AddControllersWithViews().AddNewtonsoftJson();
// Each request gets its own ItemContext, but contexts that use the same in-memory database name
// share one store. An item created in one request can therefore be read in the next, and the data
// lasts only as long as the process.
builder.Services.AddDbContext<ItemContext>(options => options.UseInMemoryDatabase("items"));

var app = builder.Build();
// Made at startup, before any request, so the folder exists when uploads are written into it and
// when the tests look for files there.
Directory.CreateDirectory(ItemsController.UploadFolder);
// Answers the request token as plain text and stores the matching cookie token on the response. A
// client must send both back, the token in the RequestVerificationToken header, for posts to pass
// antiforgery validation.
app.MapGet("/token", (IAntiforgery antiforgery, HttpContext context) => antiforgery.GetAndStoreTokens(context).RequestToken);
// For example, /Items/Read/5 goes to ItemsController's Read action with id 5.
app.MapControllerRoute("default", "{controller}/{action}/{id?}");
app.Run();

public class Item
{
    public int Id { get; set; }
    /// <summary>
    /// A missing Name makes the model state invalid, and the tests expect an error for field Name
    /// with the default Required message.
    /// </summary>
    [Required]
    public String Name { get; set; }
    public String Image { get; set; }

    // Parts 0 to 9: key, evaluator, result and header literals; parts 10 and on: properties whose values follow.
    public String GetFlex()
    {
        // Twelve comma-separated parts, with the six between object and Name empty, so Name is
        // part 10 and Image is part 11.
        return "fieldId,fieldName,item,object,,,,,,,Name,Image";
    }
}

public class ItemContext : DbContext
{
    public ItemContext(DbContextOptions<ItemContext> options) : base(options) { }

    /// <summary>
    /// By convention Id becomes the primary key, which EntityRepository.Read finds after converting
    /// the id string to int.
    /// </summary>
    public DbSet<Item> Items { get; set; }
}

public class ItemsController : FlexController<Item>
{
    public static readonly String UploadFolder = Path.Combine(AppContext.BaseDirectory, "uploads");

    public ItemsController(ItemContext context)
    {
        // m_DBContext and the repository are given the same per-request context, so both see the
        // same tracked entities.
        this.m_DBContext = context;
        this.m_EntityRepository = new EntityRepository<Item>(context);
    }

    protected override String GetUploadFolderPath()
    {
        return UploadFolder;
    }

    /// <summary>
    /// Finds the item by the record id turned into a string, which the repository converts back to
    /// the key type, then stores the file name in Image and saves. It answers true whenever Update
    /// returns.
    /// </summary>
    protected override bool SaveFileRecord(object recordId, String fileName)
    {
        Item item = GetRepository().Read(recordId.ToString());
        item.Image = fileName;
        GetRepository().Update(item);
        return true;
    }

    /// <summary>
    /// The repository works synchronously, so the saved item is wrapped in an already completed
    /// task. Create adds a new row, and the in-memory provider assigns its Id.
    /// </summary>
    protected override Task<Item> SaveNewFileContent(Item contentObject, String fileName)
    {
        contentObject.Image = fileName;
        return Task.FromResult(GetRepository().Create(contentObject));
    }

    protected override Task<Item> SaveExistingFileContent(Item contentObject, String fileName)
    {
        // Update marks every mapped property as modified, so the row takes Name and the other
        // fields from what the form bound, plus this file name.
        contentObject.Image = fileName;
        return Task.FromResult(GetRepository().Update(contentObject));
    }
}
