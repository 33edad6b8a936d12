/*
 * Holds an SQL statement together with the image bytes and the DbParameter that is to carry them,
 * so they can be passed on as one unit.
 */
using System.Data.Common;

namespace evdaro.Database
{
    public class ImageUpload
    {
        public string Sql;
        public byte[] Bytes;
        public DbParameter Parameter;

        public ImageUpload(string sql, byte[] bytes, DbParameter parameter)
        {
            this.Sql = sql;
            this.Bytes = bytes;
            this.Parameter = parameter;
        }
    }
}
