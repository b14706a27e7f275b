// DataRabbit on the local MySQL/MariaDB server: creates a database, stores and queries a few entities.
// Usage: dotnet run --project examples/DataRabbitExample [host] [port] [user] [password]
using System;
using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;

string host = args.Length > 0 ? args[0] : "127.0.0.1";
int port = args.Length > 1 ? int.Parse(args[1]) : 3306;
string user = args.Length > 2 ? args[2] : "rabbit";
string password = args.Length > 3 ? args[3] : "rabbit";

TransactionScopeFactory Open(string database)
{
    TransactionScopeFactory factory = new TransactionScopeFactory();
    factory.DataConfiguration = new MysqlDataConfiguration(host, port, user, password, database, "utf8mb4");
    factory.Initialize();
    return factory;
}

Open("mysql").NewTransactionScope().NewRelationAccesser().DoCommand("create database if not exists rabbit_example");
TransactionScopeFactory shop = Open("rabbit_example");
shop.NewTransactionScope().NewRelationAccesser().DoCommand("create table if not exists Product (Id int auto_increment primary key, Name varchar(50), Price decimal(10,2))");

using (TransactionScope scope = shop.NewTransactionScope(true))
{
    IOrmAccesser<Product> products = scope.NewOrmAccesser<Product>();
    products.Insert(new Product { Name = "tea", Price = 3.5m });
    products.Insert(new Product { Name = "cake", Price = 7m });
    scope.Commit();
}

IOrmAccesser<Product> reader = shop.NewTransactionScope().NewOrmAccesser<Product>();
foreach (Product p in reader.GetMuch(new SingleFilterTree(new Filter("Price", 5m, ComparisonOperators.Greater)), null, new Orderby("Name", true)))
{
    Console.WriteLine("{0} {1} {2}", p.Id, p.Name, p.Price);
}
Console.WriteLine("products: {0}, average price: {1}", reader.GetCount(), reader.GetAggregateValue<decimal>(AggregateQueryType.Avg, "Price"));

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
}
