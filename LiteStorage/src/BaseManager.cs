/*
 * Probes whether the database that LiteManager opens for BaseStorModel opens and answers a query,
 * turning any exception into false, and declares a plain record of an error's id, code and
 * message.
 */
namespace LiteStorage {
    public static class BaseManager {
        public static bool ValidatePassword() {
            try {
                using (var db = LiteManager<ViewModels.BaseModel.BaseStorModel>.OpenLiteDatabase()) {

                    if (db != null) {

                        db.CollectionExists("BasicUser");
                        return true;
                    }
                }
            } catch {
                return false;
            }
            return false;
        }
    }

    public class OptErrorInfo {
        public int ErrId { get; set; }
        public string ErrCode { get; set; }
        public string ErrMessage { get; set; }
    }
}
