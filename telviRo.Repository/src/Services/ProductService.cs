/*
 * Joins string lists with hyphens; SkuGenerator sorts the caller's list in place and appends key
 * unless it is "0". Both return null for a null or empty list.
 */
namespace telviRo.Repository.Services;

public class ProductService
{
    public static string SkuGenerator(List<string>? data, string key = "0")
    {
        string? res = null;
        if (data is not null && data.Any())
        {
            data.Sort();
            if (key != "0") data.Add(key);
            res = string.Join("-", data);
        }
        return res;
    }
    public static string KeyGenerator(List<string>? data)
    {
        string? res = null;
        if (data is not null && data.Any())
        {
            res = string.Join("-", data);
        }
        return res;
    }
}
