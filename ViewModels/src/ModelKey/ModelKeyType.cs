namespace ViewModels.ModelKey
{
    /// <summary>
    /// 索引类型
    /// </summary>
    public enum ModelKeyType
    {
        /// <summary>
        /// The numbers start at 4097 and run on in order. The stored value is the number, so
        /// existing members must not be renumbered.
        /// </summary>
        LKEY_INDEX = 4097, //4097 kBucketSize  LITE DB 默认 索引类型，升序向下扩散
        LKEY_REF = 4098,  //缺省 LITE DB 默认索引类型，升序向上扩散
        LKEY_INDEX_BTREE = 4099, //4099 升序向下扩散，用于普通索引
        LKEY_INDEX_BMAP = 4100, //4100 升序向上扩散，用于普通索引
        LKEY_INDEX_REVS = 4101, //4101 降序 降序检索结果区间
        LKEY_INDEX_3RD = 4102, //4102 预留

        LKEY_GUID = 4103, //4103
        LKEY_SEQID = 4104, //4104
        LKEY_BIG_OBJECTID = 4105, //大数值的ID，64位

    }
}
