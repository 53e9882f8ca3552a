/*
 * Stored login settings for one user name, marked as a unique index key. The name starts empty and
 * auto-login starts off, with password fields and an access token kept alongside.
 */
using ViewModels.BaseModel;
using ViewModels.ModelKey;

namespace ViewModels.StorageModel
{
    public class LoginInfo : BaseStorModel
    {
        public LoginInfo()
        {
            this.UserName = "";
            this.IsAutoLogin = false;
        }
        [ModelKey(true, ModelKeyType.LKEY_INDEX)]
        public string UserName { set; get; }
        public string UserPwd { set; get; }
        public string SourcePassword { set; get; }
        public bool IsRemember { set; get; }
        public bool IsAutoLogin { set; get; }

        public string AccessToken { set; get; }
    }
}
