/*
 * Stored history row for an SMS verification send: phone number, last send time and whether it
 * succeeded.
 */
using LiteDB;
using ViewModels.BaseModel;

namespace ViewModels.Mobile
{
    /// <summary>
    /// 短信验证记录表，记录行为记录
    /// </summary>
    public class SmsVerifyCodeHistory: BaseStorModel
    {
        public long LastSendTime { set; get; }
        public string MobilePhone { set; get; }
        public bool Sucessed { set; get; }
    }
}
