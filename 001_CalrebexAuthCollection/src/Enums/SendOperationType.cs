namespace Calrebex.AuthCollection.Enums
{
    /// <summary>
    /// Numbered from zero in declaration order, so reordering members changes the integer each name
    /// maps to.
    /// </summary>
    public enum SendOperationType
    {
        WRITE_ONCE,       //一次性写入
        PARTITION_START,  //分区写入开始
        PARTITION_DATA,   //分区写入的数据
        PARTITION_FINISH, //分区写入结束
        READ_ONCE,        //一次性读取
        READ_CRC32        //crc32
    }
}
