/*
 * Stored record of one token request: access and refresh tokens, scope, expiry, whether it
 * succeeded and when it was requested, plus the inherited id and timestamps.
 */
using LiteDB;
using ViewModels.BaseModel;
using ViewModels.ModelKey;

namespace ViewModels.AccessToken
{
    public class OCAccessToken : BaseStorModel
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Scope { get; set; }
        public long Expire { get; set; }
        public bool IsUserToken { get; set; }

        public bool Sucessed { get; set; }
        public long RequestTime { get; set; }
  
       
    }
}
