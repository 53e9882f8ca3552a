// Example: stores a few records through LiteManager in data/config.dat and prints what comes back.
using System;
using System.IO;
using LiteDB;
using LiteStorage;
using ViewModels.BaseModel;
using ViewModels.StorageModel;

// Each run starts from an empty data/ folder; LiteManager creates it again.
if (Directory.Exists("data")) {
    Directory.Delete("data", true);
}

// Checks the configured password against the data file; the tests expect true for the password the
// file was created with.
Console.WriteLine("password check: " + BaseManager.ValidatePassword());
LiteManager<TerminalInfo>.SetPassword("wrong");
// The tests expect Exists() to report false, not throw, when the password is wrong.
Console.WriteLine("Exists() with a wrong password: " + LiteManager<TerminalInfo>.Exists());

// Without the delete above, alice and bob from an earlier run would make these inserts return 0,
// because UserName is a unique key.
Console.WriteLine("insert alice, id " + LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "alice" }));
var bob = new LoginInfo { UserName = "bob" };
Console.WriteLine("insert bob, id " + LiteManager<LoginInfo>.Insert(bob));
// The second "bob" breaks the unique UserName key, so this prints id 0 and stores nothing.
Console.WriteLine("insert bob again, id " + LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "bob" }));

// Pages count from 1, so page 2 of size 1 skips one row and holds bob; DataTotal is 2 and PageCout
// is 2 / 1 = 2.
var page = LiteManager<LoginInfo>.FindPage(x => x.Id > 0, 2, 1);
Console.WriteLine("page 2 of size 1: " + page.Data[0].UserName + ", DataTotal " + page.DataTotal + ", PageCout " + page.PageCout);

bob.UserPwd = "secret";
LiteManager<LoginInfo>.Update(bob);
Console.WriteLine("updated bob, UserPwd " + LiteManager<LoginInfo>.FindById(bob.Id).UserPwd);

Console.WriteLine("delete bob: " + LiteManager<LoginInfo>.Delete(bob));
// The query removes alice and returns 1, leaving 0 rows.
Console.WriteLine("delete UserName = alice: " + LiteManager<LoginInfo>.Delete(Query.EQ("UserName", "alice")) + " removed, " + LiteManager<LoginInfo>.CalculateTotal() + " left");

File.WriteAllText("hello.txt", "hello attachment");
// Building from a path reads the file in; "hello attachment" is 16 ASCII bytes, so DataLength
// prints 16.
var attachment = new Attachment("hello.txt");
var stored = LiteManager<Attachment>.FindById(LiteManager<Attachment>.Insert(attachment));
Console.WriteLine("attachment " + stored.SourceFileName + ", " + stored.DataLength + " bytes: " + System.Text.Encoding.UTF8.GetString(stored.AttachmentData));
// SaveFile adds the stored ".txt" extension and returns the name, so this prints hello-copy.txt.
Console.WriteLine("saved to " + stored.SaveFile("hello-copy"));

Console.WriteLine("upload task mode: " + new AutoUploadTask { TaskRunMode = TaskRunCycleMode.TRCM_CRON }.TaskModeName);
