// Example host (stand-in for nopCommerce's database): in-memory data, seeded from App_Data/data.json at start.
using System.Text.Json;
using System.Text.Json.Nodes;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace ExampleHost;

public class Setting
{
    public string Name { get; set; }
    public JsonNode Value { get; set; }
    public int StoreId { get; set; }
}

public class DataStore
{
    public List<Store> Stores { get; set; } = new();
    public List<Currency> Currencies { get; set; } = new();
    public List<Country> Countries { get; set; } = new();
    public List<StateProvince> StateProvinces { get; set; } = new();
    public List<Customer> Customers { get; set; } = new();
    public List<Address> Addresses { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<ShoppingCartItem> Cart { get; set; } = new();
    public List<Discount> Discounts { get; set; } = new();
    public List<CheckoutAttribute> CheckoutAttributes { get; set; } = new();
    public List<CheckoutAttributeValue> CheckoutAttributeValues { get; set; } = new();
    public List<GenericAttribute> GenericAttributes { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<OrderItem> OrderItems { get; set; } = new();
    public List<OrderNote> OrderNotes { get; set; } = new();
    public List<DiscountUsageHistory> DiscountUsage { get; set; } = new();
    public List<Setting> Settings { get; set; } = new();
    public Dictionary<string, string> Resources { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<string> Permissions { get; set; } = new();
    public List<string> InstalledPlugins { get; set; } = new();
    public List<string> ErrorLog { get; set; } = new();
    public decimal FlatShipping { get; set; }
    public decimal TaxRate { get; set; }

    public static DataStore Load(string path)
    {
        var data = JsonSerializer.Deserialize<DataStore>(File.ReadAllText(path));
        data.Resources = new(data.Resources, StringComparer.OrdinalIgnoreCase);
        return data;
    }

    /// <summary>Gives the entity the next free id and adds it.</summary>
    public T Add<T>(List<T> list, T entity) where T : BaseEntity
    {
        lock (list)
        {
            // Each id is the largest id in the list plus one (1 for an empty list), so removing
            // the last entity lets its id be given out again; nopCommerce's repository instead
            // leaves ids to the database's identity column.
            entity.Id = list.Count == 0 ? 1 : list.Max(e => e.Id) + 1;
            list.Add(entity);
        }
        return entity;
    }
}
