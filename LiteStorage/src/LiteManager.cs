/*
 * Gives each model type PO a static set of LiteDB operations on a collection named after the
 * type's simple name. That collection lives in a file under the data folder, either the one
 * ModelKeyUtil picks for the type or Base.dat. Each data operation opens its own LiteDatabase
 * through OpenLiteDatabase and disposes it before returning, so query results are copied into
 * lists while the database is still open. Because the class is generic and static, fields such as
 * Password and the static constructor exist once per PO. Most reads log exceptions and return
 * empty or zero values, and Merge and FindPage are built from GetId, FindById, Update, Insert,
 * Find and CalculateTotal.
 */
namespace LiteStorage {
    using LiteDB;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using ViewModels;
    using ViewModels.ModelKey;

    public static class LiteManager<PO> {

        /// <summary>
        /// Set Default DataBase folder
        /// </summary>
        private static string defaultDatabasePath = "data";

        /// <summary>
        /// Default database file name.
        /// </summary>
        private static string defaultDatabase = "Base.dat";

        /// <summary>
        /// 存储加密密码信息
        /// </summary>
        private static string Password = "YOUR_DB_PASSWORD";

        /// <summary>
        /// 是否启用数据库加密
        /// </summary>
        private static bool EnablePassword = true;

        /// <summary>
        /// BsonMapper.Global is LiteDB's process-wide mapper, so whatever is registered on it
        /// applies to every LiteManager type at once.
        /// </summary>
        private static BsonMapper globalMapper = BsonMapper.Global;

        private static bool isRegister = false;

        /// <summary>
        /// Looked up by a fixed name, so every closed LiteManager type writes to the same log4net
        /// logger.
        /// </summary>
        private static log4net.ILog Logger = log4net.LogManager.GetLogger("LiteManager");

        /// <summary>
        /// Runs once per closed type, before its first static member is used, so the data folder
        /// exists before any database file is opened under it; the folder and the log4net config
        /// path are both relative to the process working directory.
        /// </summary>
        static LiteManager() {
            if (!Directory.Exists(defaultDatabasePath)) {
                Directory.CreateDirectory(defaultDatabasePath);
            }

            // Re-applies the log4net configuration each time another PO type is first used.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("config/log4net.config"));
            MapperBinding();
        }

        private static void UnRegister() {
        }

        /// <summary>
        /// LiteDB Register mapper for entity attach file
        /// </summary>
        public static void MapperBinding() {
        }

        /// <summary>
        /// Changes the password only for this PO, since every other LiteManager type keeps its own
        /// copy of the static field; the value is read each time a connection string is built, so
        /// only later opens use it.
        /// </summary>
        public static void SetPassword(string pwd) {
            Password = pwd;
        }

        /// <summary>
        /// Open database with special file name and password
        /// </summary>
        /// <returns></returns>
        public static LiteDatabase OpenLiteDatabase() {
            // Select file name and table name via himself
            return new LiteDatabase(GetCurrObjectDBFullName());
        }

        /// <summary>
        /// Over write method for returning full object database name
        /// </summary>
        /// <returns></returns>
        public static string GetCurrObjectDBFullName() {
            var filename = ModelKeyUtil.GetDatabaseFileName(typeof(PO));
            if (string.IsNullOrEmpty(filename)) {
                filename = defaultDatabase;
            }

            // Example: with no file name from ModelKeyUtil and encryption on, this builds
            // "Filename=data/Base.dat;Password=" followed by the current password, which LiteDB
            // parses as its connection string.
            var dbName = "Filename=" + defaultDatabasePath + "/" + filename + ";";

            if (EnablePassword)
            {
                dbName =dbName + "Password=" + Password ;
            }

            return dbName;
        }



        /// <summary>
        /// Looks up a public property named exactly Id; a type without one gets null, which GetId
        /// turns into 0.
        /// </summary>
        public static PropertyInfo GetIdPropByType(Type type) {
            return type.GetProperty("Id");
        }

        /// <summary>
        /// 根据type，提取对象中ID属性值，
        /// </summary>
        /// <param name="po">关联传入对象</param>
        /// <returns></returns>
        public static long GetId(PO po) {
            // Null gives -1, a type with no Id property gives 0, and only otherwise is the Id
            // value read.
            if (po != null) {
                // Uses the runtime type of po, unlike SetUpdate, which uses typeof(PO).
                var info = GetIdPropByType(po.GetType());

                if (info != null) {
                    // The value goes through its text: an int Id of 42 becomes "42" and then 42L.
                    // A null Id or non-numeric text makes ToString or long.Parse throw, and
                    // nothing here catches it.
                    return long.Parse(info.GetValue(po).ToString());
                }

                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Set up update time automation.
        /// </summary>
        /// <param name="po"></param>
        public static void SetUpdate(PO po) {
            if (po != null) {
                // The property must accept a DateTime; the stamp is local time from DateTime.Now,
                // and a type without UpdateTime is left unchanged.
                var info = typeof(PO).GetProperty("UpdateTime");
                if (info != null) {
                    info.SetValue(po, DateTime.Now);
                }
            }
        }

        public static bool Exists() {
            bool existTable = false;
            // Any failure to open, such as a wrong password, is logged and reported as false, the
            // same answer as a missing collection.
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    existTable = liteDatabase.CollectionExists(collectionName);
                }
            } catch (Exception exc) {
                Logger.Error("Error-003:", exc);
            }

            return existTable;
        }

        public static PO Update(PO po) {
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    var collection = liteDatabase.GetCollection<PO>(collectionName);

                    // UpdateTime is stamped before the write so the stored document carries it; if
                    // the write then throws, po keeps the new time although default(PO) is
                    // returned.
                    SetUpdate(po);
                    // Matches the stored document by its id; the bool LiteDB returns is not
                    // checked, so po comes back whenever no exception occurs.
                    collection.Update(po);
                }
            } catch (Exception exc) {
                Logger.Error("error-002:" + exc.Message, exc);
                return default(PO);
            }

            return po;
        }

        public static List<PO> FindAll() {
            List<PO> changeList = new List<PO>();
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    // A missing collection yields an empty list without any query being run.
                    if (liteDatabase.CollectionExists(collectionName)) {
                        var collection = liteDatabase.GetCollection<PO>(collectionName);
                        var result = collection.FindAll();
                        // Results are copied inside the using block because the enumeration reads
                        // from the database, which is closed once the block ends.
                        foreach (var changeRes in result) {
                            changeList.Add(changeRes);
                        }
                    }
                }
            } catch (Exception exc) {
                Console.WriteLine(exc.Message);
                Logger.Error("Error:004", exc);
            }

            return changeList;
        }

        /// <summary>
        /// Returns at most limit documents after skipping skip; with the defaults, a query matching
        /// 2500 documents returns the first 1000.
        /// </summary>
        public static List<PO> Find(Query query, int skip = 0, int limit = 1000) {
            List<PO> changeList = new List<PO>();
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    if (liteDatabase.CollectionExists(collectionName)) {
                        var collection = liteDatabase.GetCollection<PO>(collectionName);

                        var result = collection.Find(query, skip, limit);
                        if (result != null) {
                            foreach (var changeRes in result) {
                                changeList.Add(changeRes);
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                Console.WriteLine(exc.Message);
                Logger.Error("Error-005:", exc);
            }

            return changeList;
        }

        /// <summary>
        /// Same flow as the Query overload, but the filter is a LINQ predicate that LiteDB
        /// translates into its own query.
        /// </summary>
        public static List<PO> Find(Expression<Func<PO, bool>> predicate, int skip = 0, int limit = 1000) {
            List<PO> changeList = new List<PO>();
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    if (liteDatabase.CollectionExists(collectionName)) {
                        var collection = liteDatabase.GetCollection<PO>(collectionName);

                        var result = collection.Find(predicate, skip, limit);
                        if (result != null) {
                            foreach (var changeRes in result) {
                                changeList.Add(changeRes);
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                Console.WriteLine(exc.Message);
                Logger.Error("Error-006", exc);
            }

            return changeList;
        }

        /// <summary>
        /// 查询分页数据
        /// </summary>
        /// <param name="predicate">查询条件，null为查询全部</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页行数</param>
        /// <returns></returns>
        public static PageInfo<PO> FindPage(Expression<Func<PO, bool>> predicate, long pageIndex, long pageSize) {
            // A non-positive size returns an empty page with index 0 and size 0 without touching
            // the database.
            if (pageSize <= 0) {
                return new PageInfo<PO>(0, 0);
            }

            // A null predicate matches every document, so both the count and the page cover the
            // whole collection.
            if (predicate == null) {
                predicate = x => true;
            }

            // Counting opens the database separately from the page fetch below, so writes in
            // between can make DataTotal disagree with Data.
            var calTotal = CalculateTotal(predicate);

            var calPage = pageIndex;
            // Page numbers are 1-based; 0 or a negative index is treated as page 1 and stored that
            // way in the result.
            if (calPage <= 0) {
                calPage = 1;
            }

            var pageInfo = new PageInfo<PO>(calPage, pageSize);
            pageInfo.DataTotal = calTotal;

            // Example: page 3 with size 20 skips 40 and takes 20. Both values are narrowed to int
            // for Find, and the size never passes through the PageSize setter's 1000 limit because
            // the constructor is used.
            long skip = (calPage - 1) * pageSize;
            pageInfo.Data = Find(predicate, (int)skip, (int)pageSize);

            return pageInfo;
        }


        /// <summary>
        /// 查询分页数据
        /// </summary>
        /// <param name="predicate">查询条件</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns></returns>
        public static PageInfo<PO> FindPage(Expression<Func<PO, bool>> predicate, PageInfo<PO> pageInfo) {
            // Reads only PageIndex and PageSize from pageInfo and returns a new PageInfo rather
            // than filling the one passed in; a null pageInfo throws NullReferenceException.
            return FindPage(predicate, pageInfo.PageIndex, pageInfo.PageSize);
        }




        public static long CalculateTotal(Expression<Func<PO, bool>> predicate) {
            // An empty or missing collection and a logged error all give 0, so the caller cannot
            // tell them apart.
            long total = 0;
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    if (liteDatabase.CollectionExists(collectionName)) {
                        var collection = liteDatabase.GetCollection<PO>(collectionName);

                        total = collection.LongCount(predicate);
                    }
                }
            } catch (Exception exc) {
                Console.WriteLine(exc.Message);
                Logger.Error("Error-007", exc);
            }

            return total;
        }

        /// <summary>
        /// 计算记录总数
        /// </summary>
        /// <returns></returns>
        public static long CalculateTotal() {
            // Counts every document; as with the predicate overload, errors are logged and read as
            // 0.
            long total = 0;
            try {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    if (liteDatabase.CollectionExists(collectionName)) {
                        var collection = liteDatabase.GetCollection<PO>(collectionName);

                        total = collection.LongCount();
                    }
                }
            } catch (Exception exc) {
                Console.WriteLine(exc.Message);
                Logger.Error("Error-008", exc);
            }

            return total;
        }

        public static PO FindById(long id) {
            PO posFindById = default(PO);
            // Ids of 0 or below return default(PO) without opening the database; unlike the Find
            // methods, exceptions here are not caught and reach the caller.
            if (id > 0) {
                using (var liteDatabase = OpenLiteDatabase()) {
                    var collectionName = typeof(PO).Name;
                    var collection = liteDatabase.GetCollection<PO>(collectionName);
                    var keys = ModelKeyUtil.GetCustomKeys(typeof(PO));

                    // The id is wrapped as an Int64 BsonValue and looked up against the
                    // collection's document id.
                    posFindById = collection.FindById(new BsonValue(id));
                }
            }

            return posFindById;
        }

        /// <summary>
        /// Upserts by Id: an existing positive Id updates, otherwise the object is inserted. This
        /// costs an extra database open for the lookup. A failed update or insert returns
        /// default(PO).
        /// </summary>
        public static PO Merge(PO po) {
            // GetId returns -1 for null, so a null po goes to Insert, which rejects it with 0, and
            // Merge then returns default(PO).
            long id = GetId(po);
            if (id > 0) {
                PO byId = FindById(id);
                // The stored copy's Id must also be positive before the call is treated as an
                // update.
                if (byId != null && GetId(byId) > 0) {
                    return Update(po);
                }
                else {
                    // A positive Id with no stored document is inserted instead; a 0 from Insert
                    // marks failure.
                    if (Insert(po) == 0) {
                        return default(PO);
                    }
                    return po;
                }
            }
            else {
                if (Insert(po) == 0) {
                    return default(PO);
                }
            }

            return po;
        }

        /// <summary>
        /// Returns the count of rows that LiteDB removed.
        /// </summary>
        public static int Delete(BsonExpression delQuery) {
            // No exception handling here: open failures and bad expressions propagate to the
            // caller.
            using (var liteDatabase = OpenLiteDatabase()) {
                var collectionName = typeof(PO).Name;
                var collection = liteDatabase.GetCollection<PO>(collectionName);
                return collection.DeleteMany(delQuery);
            }
        }

        /// <summary>
        /// Only a zero Id is rejected; the result tells whether a row was removed.
        /// </summary>
        public static bool Delete(PO po) {
            if (po == null) {
                Console.WriteLine("插入对象不能为空！");
                return false;
            }

            // A type with no Id property also yields 0 here and is rejected, while negative Ids
            // still reach LiteDB.
            long delId = GetId(po);
            if (delId == 0) {
                return false;
            }

            using (var liteDatabase = OpenLiteDatabase())
            {
                var collectionName = typeof(PO).Name;
                var collection = liteDatabase.GetCollection<PO>(collectionName);
                // Deletes by document id wrapped as Int64 and returns false when nothing matched.
                return collection.Delete(new BsonValue(delId));
            }
        }


        /// <summary>
        /// Prepares keys and indexes, then inserts po and returns its new id as a long, or 0 for
        /// null input or a failed insert.
        /// </summary>
        public static long Insert(PO po) {
            if (po == null) {
                Console.WriteLine("插入对象不能为空！");
                return 0;
            }

            long result = 0;
            using (var liteDatabase = OpenLiteDatabase()) {
                var collectionName = typeof(PO).Name;
                var collection = liteDatabase.GetCollection<PO>(collectionName);

                // Key metadata comes from ModelKeyUtil for the type; index setup runs on every
                // call, and LiteDB's EnsureIndex leaves an existing index in place.
                var keys = ModelKeyUtil.GetCustomKeys(typeof(PO));
                foreach (var key in keys) {
                    switch (key.KeyType) {
                        // Primary key is special index and mark as Unique value
                        case ModelKeyType.LKEY_GUID:
                            // Fills an empty string primary key with a generated id, so supplied
                            // values are kept.
                            if (key.PropertyType.Equals(typeof(string))) {
                                var val = key.Porperty.GetValue(po) as string;
                                if (string.IsNullOrEmpty(val)) {
                                    var id = ObjectId.NewObjectId().ToString();
                                    key.Porperty.SetValue(po, id);
                                }
                            }

                            break;

                        case ModelKeyType.LKEY_BIG_OBJECTID:
                            var objId = ObjectId.NewObjectId().ToString();
                            Console.WriteLine("-----objId:" + objId);
                            // Compares type names rather than types, then uses the same fill rule
                            // as the GUID case: only an empty string key gets a new ObjectId
                            // string.
                            if (typeof(string).Name.Equals(key.PropertyType.Name)) {
                                var gVal = key.Porperty.GetValue(po) as string;
                                if (string.IsNullOrEmpty(gVal)) {
                                    var id = ObjectId.NewObjectId().ToString();
                                    key.Porperty.SetValue(po, id);
                                }
                            }

                            break;

                        // Non-unique index keys get an ordinary index here; unique keys are given
                        // a unique index just below instead.
                        case ModelKeyType.LKEY_INDEX:
                            if (!key.IsUnqiue) {
                                collection.EnsureIndex(key.PropertyName, false);
                            }

                            break;
                    }

                    // Applies to every key kind, so a unique GUID key also gets a unique index; a
                    // duplicate value then makes the insert below throw, which is caught and
                    // yields 0.
                    if (key.IsUnqiue) {
                        collection.EnsureIndex(key.PropertyName, true);
                    }
                }

                try {
                    // AsInt64 assumes a numeric document id; a failed insert or non-numeric id
                    // leaves the result at 0 and is logged.
                    result = collection.Insert(po).AsInt64;
                } catch (Exception exc) {
                    Console.WriteLine("err01:" + exc.Message);
                    Logger.Error("err01:", exc);
                }
            }

            return result;
        }

        public static long Inserts(List<PO> pos) {
            if (pos == null || pos.Count == 0) {
                Console.WriteLine("插入对象不能为空！");
                return 0;
            }

            long result = 0;
            using (var liteDatabase = OpenLiteDatabase()) {
                var collectionName = typeof(PO).Name;
                var collection = liteDatabase.GetCollection<PO>(collectionName);

                var keys = ModelKeyUtil.GetCustomKeys(typeof(PO));
                // Keys are prepared per item, so EnsureIndex repeats for each element. A null
                // element makes reflection's GetValue throw as soon as a GUID or ObjectId key is
                // read, and that happens outside the try.
                for (int i = 0; i < pos.Count; i++) {
                    var po = pos[i];
                    foreach (var key in keys) {
                        //Primary key is special index and mark as Unique value
                        switch (key.KeyType) {
                            case ModelKeyType.LKEY_GUID:
                                if (key.PropertyType.Equals(typeof(string))) {
                                    var val = key.Porperty.GetValue(po) as string;
                                    if (string.IsNullOrEmpty(val)) {
                                        var id = ObjectId.NewObjectId().ToString();
                                        key.Porperty.SetValue(po, id);
                                    }
                                }

                                break;

                            case ModelKeyType.LKEY_BIG_OBJECTID:
                                var objId = ObjectId.NewObjectId().ToString();
                                Console.WriteLine("-----objId:" + objId);
                                if (typeof(string).Name.Equals(key.PropertyType.Name)) {
                                    var gVal = key.Porperty.GetValue(po) as string;
                                    if (string.IsNullOrEmpty(gVal)) {
                                        var id = ObjectId.NewObjectId().ToString();
                                        key.Porperty.SetValue(po, id);
                                    }
                                }

                                break;

                            case ModelKeyType.LKEY_INDEX:
                                if (!key.IsUnqiue) {
                                    collection.EnsureIndex(key.PropertyName, false);
                                }

                                break;
                        }

                        if (key.IsUnqiue) {
                            collection.EnsureIndex(key.PropertyName, true);
                        }
                    }
                }

                try {
                    // Inserts the whole list in one call and returns LiteDB's count of inserted
                    // documents; on an exception 0 is returned, and ids filled in above stay on
                    // the objects.
                    result = collection.Insert(pos);
                } catch (Exception exc) {
                    Console.WriteLine("err01:" + exc.Message);
                    Logger.Error("err01:", exc);
                }
            }

            return result;
        }

        /// <summary>
        /// True when pwd is the password this type opens its database with.
        /// </summary>
        public static bool ValidataPassword(string pwd) {
            // With encryption off, every input fails the check; otherwise this is an ordinal
            // string comparison against this PO's current Password.
            if (EnablePassword) {
                return Password == pwd;
            }

            return false;
        }
    }
}
