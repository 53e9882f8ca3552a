/*
 * Reusable category record with a Name marked as a unique index key and a DisplayName for showing,
 * plus FSize, a plain pair of width and height doubles.
 */
using LiteDB;
using ViewModels.ModelKey;

namespace ViewModels.BaseModel
{
    /// <summary>
    /// 通用的分类对象，可继承对象
    /// </summary>
    public class BaseCategoryModle : BaseStorModel
    {
        public BaseCategoryModle() { }
        /// <summary>
        /// The implicit base constructor sets CreateTime and UpdateTime before these assignments
        /// run.
        /// </summary>
        public BaseCategoryModle(string name, string displayName) {
            this.Name = name;
            this.DisplayName = displayName;
        }

        [ModelKey(true, ModelKeyType.LKEY_INDEX)]
        public string Name { get; set; }
        public string DisplayName { get; set; }

    }
    /// <summary>
    /// 尺寸结构体
    /// </summary>
    public class FSize
    {
        public FSize() { }
        public FSize(double w, double h)
        {
            this.Width = w;
            this.Height = h;
        }
        public double Width { set; get; }
        public double Height { set; get; }
    }
}
