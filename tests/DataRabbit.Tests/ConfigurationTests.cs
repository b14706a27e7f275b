/*
 * Checks that MySQL and SQL Server configurations report their own database type, and that Parse
 * applied to a configuration's ToString text gives back an equal configuration with the same port,
 * password and user. Parse of an empty string must give null.
 */
using DataRabbit.DBAccessing;
using Xunit;

namespace DataRabbit.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ConfigurationsKeepTheirTypeAndReadTheirOwnText()
        {
            MysqlDataConfiguration mysql = new MysqlDataConfiguration("127.0.0.1", 3307, "root", "pw", "shop", "utf8mb4");
            Assert.Equal(DataBaseType.MySql, mysql.DataBaseType);
            // The cast back to the concrete class is needed to read Port and Password from the
            // parsed value.
            MysqlDataConfiguration parsed = (MysqlDataConfiguration)MysqlDataConfiguration.Parse(mysql.ToString());
            Assert.Equal(mysql, parsed);
            Assert.Equal(3307, parsed.Port);
            Assert.Equal("pw", parsed.Password);

            SqlDataConfiguration sql = new SqlDataConfiguration("db.local", "sa", "pw", "shop");
            Assert.Equal(DataBaseType.SqlServer, sql.DataBaseType);
            SqlDataConfiguration parsedSql = (SqlDataConfiguration)SqlDataConfiguration.Parse(sql.ToString());
            Assert.Equal(sql, parsedSql);
            Assert.Equal("sa", parsedSql.User);

            Assert.Null(MysqlDataConfiguration.Parse(""));
        }
    }
}
