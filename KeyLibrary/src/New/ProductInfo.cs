/*
 * Pairs a product value with the name to display for it, both fixed at construction.
 */
namespace KeyLibrary.New;

public class ProductInfo
{
    public Products Product { get; }

    public string ProductDisplayName { get; }

    public ProductInfo(Products product, string productDisplayName)
    {
        this.Product = product;
        this.ProductDisplayName = productDisplayName;
    }
}
