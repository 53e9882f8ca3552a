/*
 * Tests the generic LiteManager<T> storage layer with xUnit: inserts, updates, merges, lookups,
 * paging, counts and deletes for each model, plus the key metadata, attachments, copies and error
 * logging. Every model is stored in the same data/config.dat, and rows pile up there across tests,
 * so each test uses its own marker values ("twice", "find", "count-a") to pick out only its own
 * rows. The password is static state on the managers; any test that changes it sets it back in a
 * finally block, so the tests that follow can still open the file. The module initializer clears
 * the folder once before any test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using LiteDB;
using LiteStorage;
using ViewModels.AccessToken;
using ViewModels.BaseModel;
using ViewModels.Mobile;
using ViewModels.ModelKey;
using ViewModels.StorageModel;
using Xunit;

// Every model shares data/config.dat, which LiteDB opens exclusively.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LiteStorage.Tests
{
    public class LiteManagerTests
    {
        /// <summary>
        /// The tests expect the manager to use this password by default, and each password change
        /// is set back to it.
        /// </summary>
        const string DefaultPassword = "YOUR_DB_PASSWORD";

        /// <summary>
        /// Runs once when the test assembly loads. Without it, rows from an earlier run would break
        /// exact counts such as the single "count-a" row and the duplicate-key checks.
        /// </summary>
        [ModuleInitializer]
        internal static void StartFromEmptyDataFolder()
        {
            if (Directory.Exists("data"))
            {
                Directory.Delete("data", true);
            }
        }

        [Fact]
        public void OpenLiteDatabase_CreatesTheModelsFileWithThePassword()
        {
            // The connection string takes the form "Filename=data/config.dat;Password=..."; the
            // using block disposes the database at once, which releases the file's exclusive lock.
            Assert.Equal("Filename=data/config.dat;Password=" + DefaultPassword, LiteManager<LoginInfo>.GetCurrObjectDBFullName());
            using (LiteManager<LoginInfo>.OpenLiteDatabase()) { }
            Assert.True(File.Exists("data/config.dat"));

            // Changes only the string built for TerminalInfo; the finally block puts the password
            // back for later TerminalInfo tests.
            LiteManager<TerminalInfo>.SetPassword("other");
            try
            {
                Assert.Equal("Filename=data/config.dat;Password=other", LiteManager<TerminalInfo>.GetCurrObjectDBFullName());
            }
            finally
            {
                LiteManager<TerminalInfo>.SetPassword(DefaultPassword);
            }
        }

        [Fact]
        public void ValidatePassword_TrueForTheFilesPasswordFalseForAnother()
        {
            Assert.True(BaseManager.ValidatePassword());
            // The assertion below shows that BaseManager.ValidatePassword reads the password set
            // on LiteManager<BaseStorModel>.
            LiteManager<BaseStorModel>.SetPassword("wrong");
            try
            {
                Assert.False(BaseManager.ValidatePassword());
            }
            finally
            {
                LiteManager<BaseStorModel>.SetPassword(DefaultPassword);
            }
            // ValidataPassword checks a candidate password given as an argument and leaves the
            // configured one unchanged.
            Assert.True(LiteManager<LoginInfo>.ValidataPassword(DefaultPassword));
            Assert.False(LiteManager<LoginInfo>.ValidataPassword("wrong"));
        }

        [Fact]
        public void Insert_ReturnsAndSetsTheNewId()
        {
            var login = new LoginInfo { UserName = "insert" };
            long id = LiteManager<LoginInfo>.Insert(login);
            Assert.True(id > 0);
            // Insert both returns the new id and writes it back into the object passed in.
            Assert.Equal(id, login.Id);

            var keyed = new GuidKeyed();
            Assert.True(LiteManager<GuidKeyed>.Insert(keyed) > 0);
            // On insert, a property keyed as LKEY_GUID is filled with a non-empty value.
            Assert.False(string.IsNullOrEmpty(keyed.Code));
        }

        /// <summary>
        /// A test-only model with a single LKEY_GUID ModelKey on Code; it inherits Id from
        /// BaseStorModel.
        /// </summary>
        public class GuidKeyed : BaseStorModel
        {
            [ModelKey(true, ModelKeyType.LKEY_GUID)]
            public string Code { get; set; }
        }

        [Fact]
        public void Insert_RefusesADuplicateUniqueKeyAndNull()
        {
            Assert.True(LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "twice" }) > 0);
            // A duplicate value for the unique UserName makes Insert return 0 rather than throw,
            // and the Single check proves no second row was stored.
            Assert.Equal(0, LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "twice" }));
            Assert.Single(LiteManager<LoginInfo>.Find(x => x.UserName == "twice"));
            Assert.Equal(0, LiteManager<LoginInfo>.Insert(null));
        }

        [Fact]
        public void Inserts_ReturnsTheCountAndZeroForNoRecords()
        {
            var terminals = new List<TerminalInfo> { new TerminalInfo { CPUID = "batch" }, new TerminalInfo { CPUID = "batch" } };
            // Inserts returns the number of rows stored; an empty list and null both give 0.
            Assert.Equal(2, LiteManager<TerminalInfo>.Inserts(terminals));
            Assert.Equal(2, LiteManager<TerminalInfo>.CalculateTotal(x => x.CPUID == "batch"));
            Assert.Equal(0, LiteManager<TerminalInfo>.Inserts(new List<TerminalInfo>()));
            Assert.Equal(0, LiteManager<TerminalInfo>.Inserts(null));
        }

        [Fact]
        public void Update_StoresTheChangeAndStampsUpdateTime()
        {
            var server = new ServerInfo { IpAddress = "localhost" };
            LiteManager<ServerInfo>.Insert(server);
            // UpdateTime is set a day back so that the assertion can see Update overwrote it with
            // a later time.
            var before = DateTime.Now.AddDays(-1);
            server.UpdateTime = before;
            server.Port = 9000;

            // Update returns the same instance it was given.
            Assert.Same(server, LiteManager<ServerInfo>.Update(server));
            var stored = LiteManager<ServerInfo>.FindById(server.Id);
            Assert.Equal(9000, stored.Port);
            Assert.True(stored.UpdateTime > before);
        }

        [Fact]
        public void Merge_InsertsANewRecordAndUpdatesAStoredOne()
        {
            var token = new OCAccessToken { AccessToken = "first" };
            // A record with Id 0 is inserted and gets an id; once stored, the same object is
            // updated in place.
            LiteManager<OCAccessToken>.Merge(token);
            Assert.True(token.Id > 0);

            token.AccessToken = "second";
            LiteManager<OCAccessToken>.Merge(token);
            Assert.Equal("second", LiteManager<OCAccessToken>.FindById(token.Id).AccessToken);

            LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "merge" });
            // Merging a new record whose unique UserName is already taken gives null.
            Assert.Null(LiteManager<LoginInfo>.Merge(new LoginInfo { UserName = "merge" }));
        }

        [Fact]
        public void FindById_GivesTheStoredRecordAndNullForIdZero()
        {
            var login = new LoginInfo { UserName = "byid", UserPwd = "pw" };
            LiteManager<LoginInfo>.Insert(login);
            Assert.Equal("pw", LiteManager<LoginInfo>.FindById(login.Id).UserPwd);
            // Ids start above 0, so id 0 never matches and FindById gives null.
            Assert.Null(LiteManager<LoginInfo>.FindById(0));
        }

        [Fact]
        public void Find_GivesTheMatchingRecordsAndEmptyForAMissingCollection()
        {
            LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "find", AccessToken = "t" });
            Assert.Contains(LiteManager<LoginInfo>.FindAll(), x => x.UserName == "find");
            Assert.Equal("find", Assert.Single(LiteManager<LoginInfo>.Find(x => x.AccessToken == "t")).UserName);
            // A LiteDB query that starts from all rows and adds a Where clause on UserName.
            var query = Query.All();
            query.Where.Add(Query.EQ("UserName", "find"));
            Assert.Equal("t", Assert.Single(LiteManager<LoginInfo>.Find(query)).AccessToken);

            // FSize is never stored, so it has no collection, and FindAll and Find give an empty
            // result, not null.
            Assert.Empty(LiteManager<FSize>.FindAll());
            Assert.Empty(LiteManager<FSize>.Find(x => x.Width > 0));
        }

        [Fact]
        public void FindPage_GivesThePageAndTheFilteredTotals()
        {
            // Clears the collection first, because RoundTrip also stores a SmsVerifyCodeHistory;
            // with leftover rows, the null-filter page below would count more than 5.
            LiteManager<SmsVerifyCodeHistory>.Delete(Query.GT("_id", 0));
            for (int i = 0; i < 5; i++)
            {
                LiteManager<SmsVerifyCodeHistory>.Insert(new SmsVerifyCodeHistory { MobilePhone = "page", LastSendTime = i });
            }

            // Page 3 of size 2 skips (3 - 1) * 2 = 4 rows, so only LastSendTime 4 is left;
            // PageCout = ceil(5 / 2) = 3.
            var page = LiteManager<SmsVerifyCodeHistory>.FindPage(x => x.MobilePhone == "page", 3, 2);
            Assert.Equal(4, Assert.Single(page.Data).LastSendTime);
            Assert.Equal(5, page.DataTotal);
            Assert.Equal(3, page.PageCout);

            // A PageInfo for page 1 of size 4 gives 4 rows, and PageCout = ceil(5 / 4) = 2.
            var byInfo = LiteManager<SmsVerifyCodeHistory>.FindPage(x => x.MobilePhone == "page", new PageInfo<SmsVerifyCodeHistory>(1, 4));
            Assert.Equal(4, byInfo.Data.Count);
            Assert.Equal(2, byInfo.PageCout);

            // A null filter pages and counts every row in the collection.
            var all = LiteManager<SmsVerifyCodeHistory>.FindPage(null, 2, 2);
            Assert.Equal(2, all.Data.Count);
            Assert.Equal(5, all.DataTotal);
            Assert.Equal(3, all.PageCout);
        }

        [Fact]
        public void PageInfo_RefusesSizesOutside0To1000AndRoundsPageCountUp()
        {
            var pageInfo = new PageInfo<LoginInfo>();
            // Sizes are allowed from 0 to 1000 inclusive; the exception is thrown on both sides of
            // that range.
            Assert.Throws<PageSizeTooLargeExceptin>(() => pageInfo.PageSize = 1001);
            Assert.Throws<PageSizeTooLargeExceptin>(() => pageInfo.PageSize = -1);
            pageInfo.PageSize = 1000;

            pageInfo.PageSize = 20;
            pageInfo.DataTotal = 100;
            // 100 / 20 = 5 pages; 101 rounds up to 6; a page size of 0 gives 0 pages instead of a
            // division by zero.
            Assert.Equal(5, pageInfo.PageCout);
            pageInfo.DataTotal = 101;
            Assert.Equal(6, pageInfo.PageCout);
            pageInfo.PageSize = 0;
            Assert.Equal(0, pageInfo.PageCout);
        }

        [Fact]
        public void CalculateTotalAndExists_CountTheStoredRows()
        {
            LiteManager<BaseCategoryModle>.Insert(new BaseCategoryModle("count-a", "A"));
            LiteManager<BaseCategoryModle>.Insert(new BaseCategoryModle("count-b", "B"));
            // Uses >= because RoundTrip also stores a BaseCategoryModle; the exact count of 1 for
            // "count-a" depends on the folder being cleared at load.
            Assert.True(LiteManager<BaseCategoryModle>.CalculateTotal() >= 2);
            Assert.Equal(1, LiteManager<BaseCategoryModle>.CalculateTotal(x => x.Name == "count-a"));
            Assert.True(LiteManager<BaseCategoryModle>.Exists());
            // A model that was never inserted gives false for Exists and 0 for its count.
            Assert.False(LiteManager<FSize>.Exists());
            Assert.Equal(0, LiteManager<FSize>.CalculateTotal());
        }

        [Fact]
        public void Delete_RemovesByRecordAndByQuery()
        {
            var gone = new LoginInfo { UserName = "delete-one" };
            LiteManager<LoginInfo>.Insert(gone);
            Assert.True(LiteManager<LoginInfo>.Delete(gone));
            Assert.Null(LiteManager<LoginInfo>.FindById(gone.Id));
            // Deleting by record returns true once and false when the row is already gone.
            Assert.False(LiteManager<LoginInfo>.Delete(gone));

            LiteManager<LoginInfo>.Inserts(new List<LoginInfo> { new LoginInfo { UserName = "delete-a", AccessToken = "del" }, new LoginInfo { UserName = "delete-b", AccessToken = "del" } });
            // Deleting by query returns the number of rows it removed.
            Assert.Equal(2, LiteManager<LoginInfo>.Delete(Query.EQ("AccessToken", "del")));
            Assert.Empty(LiteManager<LoginInfo>.Find(x => x.AccessToken == "del"));
        }

        [Fact]
        public void ModelKeyUtil_ReadsKeysAndTheInheritedStorageFile()
        {
            // LoginInfo declares exactly one key, a unique index on UserName, which the
            // duplicate-insert tests depend on.
            var key = Assert.Single(ModelKeyUtil.GetCustomKeys(typeof(LoginInfo)));
            Assert.Equal("UserName", key.PropertyName);
            Assert.Equal(ModelKeyType.LKEY_INDEX, key.KeyType);
            Assert.True(key.IsUnqiue);
            Assert.Empty(ModelKeyUtil.GetCustomKeys(typeof(ServerInfo)));
            // LoginInfo's storage file is found through inheritance, while FSize declares none and
            // gives null.
            Assert.Equal("config.dat", ModelKeyUtil.GetDatabaseFileName(typeof(LoginInfo)));
            Assert.Null(ModelKeyUtil.GetDatabaseFileName(typeof(FSize)));

            var first = new List<ModelKeyInfo> { new ModelKeyInfo(true) };
            Assert.True(ModelKeyUtil.PutCustomKeyList("cache-test", first));
            // PutCustomKeyList adds a list only under a new name; the second put returns false and
            // the first list stays.
            Assert.False(ModelKeyUtil.PutCustomKeyList("cache-test", new List<ModelKeyInfo>()));
            Assert.Single(ModelKeyUtil.GetCustomKeyList("cache-test"));
            // SetCustomKeyList overwrites whatever list is stored; a name that was never added
            // gives null.
            ModelKeyUtil.SetCustomKeyList("cache-test", new List<ModelKeyInfo>());
            Assert.Empty(ModelKeyUtil.GetCustomKeyList("cache-test"));
            Assert.Null(ModelKeyUtil.GetCustomKeyList("missing"));
        }

        [Fact]
        public void Attachment_LoadsStoresAndReadsBackAFile()
        {
            File.WriteAllText("attach.txt", "attachment bytes");
            var attachment = new Attachment("attach.txt") { MD5Code = "attach" };
            Assert.Equal("attach.txt", attachment.SourceFileName);
            // The constructor keeps the name as given and records the extension with its leading
            // dot.
            Assert.Equal(".txt", attachment.ExtensionName);

            var stored = LiteManager<Attachment>.FindById(LiteManager<Attachment>.Insert(attachment));
            Assert.Equal(File.ReadAllBytes("attach.txt"), stored.AttachmentData);
            // "attachment bytes" is 16 ASCII characters, so it is 16 bytes.
            Assert.Equal(16, stored.DataLength);

            string saved = stored.SaveFile("attach-copy");
            // SaveFile appends the stored extension to the given name and returns the resulting
            // path.
            Assert.Equal("attach-copy.txt", saved);
            Assert.Equal(stored.AttachmentData, File.ReadAllBytes(saved));
        }

        [Fact]
        public void Attachment_MissingOrLockedFileGivesNull()
        {
            // A missing file, or one held open with FileShare.None, makes LoadResourceFile return
            // null instead of throwing.
            Assert.Null(new Attachment().LoadResourceFile("no-such-file.txt"));
            File.WriteAllText("locked.txt", "locked");
            using (new FileStream("locked.txt", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.Null(new Attachment().LoadResourceFile("locked.txt"));
            }
        }

        [Fact]
        public void Copies_HoldTheSameValues()
        {
            var login = new LoginInfo { Id = 7, UserName = "copy", UserPwd = "pw" };
            var copy = new LoginInfo();
            // CopyValueFrom, the BaseStorModel copy constructor and Clone each carry the values
            // over; Id and CreateTime are checked as well.
            copy.CopyValueFrom(login);
            Assert.Equal("copy", copy.UserName);
            Assert.Equal("pw", copy.UserPwd);
            Assert.Equal(7, new BaseStorModel(login).Id);
            Assert.Equal(login.CreateTime, new BaseStorModel().Clone(login).CreateTime);

            var attachment = new Attachment { SourceFileName = "a.bin", AttachmentData = new byte[] { 1, 2 } };
            var attachmentCopy = new Attachment(attachment);
            Assert.Equal("a.bin", attachmentCopy.SourceFileName);
            Assert.Equal(attachment.AttachmentData, attachmentCopy.AttachmentData);

            var task = new AutoUploadTask { Id = 8, FixedCycle = 9 };
            var taskCopy = new AutoUploadTask();
            // For AutoUploadTask, CopyValueFrom also copies the Id it inherits, not only its own
            // fields.
            taskCopy.CopyValueFrom(task);
            Assert.Equal(9, taskCopy.FixedCycle);
            Assert.Equal(8, taskCopy.Id);
        }

        [Fact]
        public void AutoUploadTask_NamesItsMode()
        {
            // With no TaskRunMode set, a task reports the fixed-cycle name; each mode has its own
            // display name.
            Assert.Equal("固定周期", new AutoUploadTask().TaskModeName);
            Assert.Equal("随机周期", new AutoUploadTask { TaskRunMode = TaskRunCycleMode.TRCM_RAND }.TaskModeName);
            Assert.Equal("CRON表达式", new AutoUploadTask { TaskRunMode = TaskRunCycleMode.TRCM_CRON }.TaskModeName);
        }

        [Fact]
        public void ErrorLog_AFailingCallWritesItsErrorLine()
        {
            // Confirms the file password is right before it is switched, so both logged failures
            // come from the calls below.
            Assert.True(BaseManager.ValidatePassword());
            var console = Console.Out;
            var log = new StringWriter();
            // Sends Console.Out to a StringWriter, because the logger's error lines are written to
            // the console.
            Console.SetOut(log);
            LiteManager<SmsVerifyCodeHistory>.SetPassword("wrong");
            try
            {
                Assert.False(LiteManager<SmsVerifyCodeHistory>.Exists());
                LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "logged" });
                // The repeated unique UserName makes this second insert fail.
                LiteManager<LoginInfo>.Insert(new LoginInfo { UserName = "logged" });
            }
            finally
            {
                // Both the password and the console are restored even if an assertion fails, so
                // later tests still use the real file and output.
                LiteManager<SmsVerifyCodeHistory>.SetPassword(DefaultPassword);
                Console.SetOut(console);
            }
            // Each failure is logged with the prefix "ERROR LiteManager - " followed by its own
            // label.
            Assert.Contains("ERROR LiteManager - Error-003", log.ToString());
            Assert.Contains("ERROR LiteManager - err01", log.ToString());
        }

        [Fact]
        public void EveryModel_RoundTripsThroughInsertAndFindById()
        {
            // Each model must keep its string property unchanged through Insert and FindById.
            RoundTrip(new LoginInfo { UserName = "round" }, x => x.UserName);
            RoundTrip(new ServerInfo { IpAddress = "round" }, x => x.IpAddress);
            RoundTrip(new TerminalInfo { TerminalSN = "round" }, x => x.TerminalSN);
            RoundTrip(new OCAccessToken { RefreshToken = "round" }, x => x.RefreshToken);
            RoundTrip(new SmsVerifyCodeHistory { MobilePhone = "round" }, x => x.MobilePhone);
            RoundTrip(new BaseCategoryModle("round", "Round"), x => x.Name);
            RoundTrip(new AutoUploadTask { CronExpress = "round" }, x => x.CronExpress);
            RoundTrip(new Attachment { MD5Code = "round" }, x => x.MD5Code);
        }

        /// <summary>
        /// Passes the model's type name as the message for the id check, so a failure says which
        /// model broke; it then reads the row back by the returned id.
        /// </summary>
        static void RoundTrip<T>(T po, Func<T, string> value) where T : BaseStorModel
        {
            long id = LiteManager<T>.Insert(po);
            Assert.True(id > 0, typeof(T).Name);
            Assert.Equal("round", value(LiteManager<T>.FindById(id)));
        }
    }
}
