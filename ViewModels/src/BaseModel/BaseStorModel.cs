using LiteDB;
using System;
using System.Reflection;
namespace ViewModels.BaseModel
{
    /// <summary>
    /// Every model that derives from this class inherits this storage file, because the attribute
    /// is looked up on the concrete type through reflection.
    /// </summary>
    [StorageFile("config.dat")]
    public class BaseStorModel
    {
        private long _id = 0;
        /// <summary>
        /// With BsonId(true), LiteDB fills in the id on insert while it is still 0.
        /// </summary>
        [BsonId(true)]
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public DateTime CreateTime { set; get; }

        public DateTime UpdateTime { set; get; }


        /// <summary>
        /// Kept out of storage and used only for display state.
        /// </summary>
        [BsonIgnore]
        public bool IsSelected { get; set; }

        // 显示序号数值
        [BsonIgnore]
        public long DisplaySeqNum { get; set; }

        public BaseStorModel(BaseStorModel po)
        {
            this.CopyValueFrom(po);
        }
        public BaseStorModel Clone(BaseStorModel obj)
        {
            return new BaseStorModel(obj);
        }
        /// <summary>
        /// Copies each public instance property that has a setter by reflection, so obj must be of
        /// this type or a subtype; any failure is only logged, which can leave some properties
        /// copied and others not.
        /// </summary>
        public void CopyValueFrom(object obj)
        {
            Type dstType = this.GetType();
            PropertyInfo[] properties = null;
            try
            {
                properties = dstType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreReturn);

                foreach (PropertyInfo _prop in properties)
                {
                    object v = _prop.GetValue(obj);

                    if (_prop.CanWrite)
                    {
                        _prop.SetValue(this, v);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("CS_ERR_1001:" + e.Message);
            }
        }
        /// <summary>
        /// Both timestamps use local time and are set at construction.
        /// </summary>
        public BaseStorModel()
        {
            CreateTime = DateTime.Now;
            UpdateTime = DateTime.Now;
        }

    }
}
