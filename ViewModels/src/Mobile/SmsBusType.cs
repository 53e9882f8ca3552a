/*
 * Three SMS business kinds, numbered 0 to 2.
 */
using LiteDB;
using ViewModels.BaseModel;
using ViewModels.ModelKey;

namespace ViewModels.Mobile
{
    public enum SmsBusType{
        SBT_BASIC =  0,
        SBT_REG = 1,
        SBT_REPWD = 2
    }
}
