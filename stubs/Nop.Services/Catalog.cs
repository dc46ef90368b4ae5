// Stand-in for the host's catalog services (nopCommerce is not served): products, product
// attributes, their mappings and values, categories and manufacturers, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Services
{
    /// <summary>
    /// In-memory table that gives new rows their ids.
    /// </summary>
    public class MemoryTable<T> where T : BaseEntity
    {
        private readonly List<T> _rows = new List<T>();

        public void Insert(T entity)
        {
            lock (_rows)
            {
                entity.Id = _rows.Count == 0 ? 1 : _rows.Max(r => r.Id) + 1;
                _rows.Add(entity);
            }
        }

        public void Delete(T entity)
        {
            lock (_rows)
                _rows.Remove(entity);
        }

        public T GetById(int id)
        {
            lock (_rows)
                return _rows.FirstOrDefault(r => r.Id == id);
        }

        public IList<T> All()
        {
            lock (_rows)
                return _rows.ToList();
        }
    }
}

namespace Nop.Services.Catalog
{
    using Nop.Services;

    public interface IProductService
    {
        Product GetProductById(int productId);
        void InsertProduct(Product product);

        /// <summary>
        /// Searches products; 0, null and empty filters match everything.
        /// </summary>
        IPagedList<Product> SearchProducts(IList<int> categoryIds = null, int manufacturerId = 0, int storeId = 0,
            int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false,
            int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class ProductService : IProductService
    {
        private readonly MemoryTable<Product> _products = new MemoryTable<Product>();

        public Product GetProductById(int productId)
        {
            return _products.GetById(productId);
        }

        public void InsertProduct(Product product)
        {
            _products.Insert(product);
        }

        public IPagedList<Product> SearchProducts(IList<int> categoryIds = null, int manufacturerId = 0, int storeId = 0,
            int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false,
            int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var categories = (categoryIds ?? new List<int>()).Where(id => id != 0).ToList();
            var found = _products.All().Where(p =>
                (showHidden || p.Published) &&
                (categories.Count == 0 || p.CategoryIds.Any(categories.Contains)) &&
                (manufacturerId == 0 || p.ManufacturerIds.Contains(manufacturerId)) &&
                (storeId == 0 || p.StoreIds.Count == 0 || p.StoreIds.Contains(storeId)) &&
                (vendorId == 0 || p.VendorId == vendorId) &&
                (productType == null || p.ProductTypeId == (int)productType.Value) &&
                (string.IsNullOrEmpty(keywords) || (p.Name ?? "").IndexOf(keywords, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(p => p.Name).ToList();
            return new PagedList<Product>(found, Math.Max(pageIndex, 0), pageSize);
        }
    }

    public interface IProductAttributeService
    {
        IList<ProductAttribute> GetAllProductAttributes();
        ProductAttribute GetProductAttributeById(int productAttributeId);
        void InsertProductAttribute(ProductAttribute productAttribute);

        ProductVariantAttribute GetProductVariantAttributeById(int productVariantAttributeId);
        void InsertProductVariantAttribute(ProductVariantAttribute productVariantAttribute);
        void UpdateProductVariantAttribute(ProductVariantAttribute productVariantAttribute);
        void DeleteProductVariantAttribute(ProductVariantAttribute productVariantAttribute);

        IList<ProductVariantAttributeValue> GetProductVariantAttributeValues(int productVariantAttributeId);
        void InsertProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue);
        void UpdateProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue);
        void DeleteProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue);
    }

    /// <summary>
    /// Rows are held by reference, so an update has nothing left to write.
    /// </summary>
    public class ProductAttributeService : IProductAttributeService
    {
        private readonly MemoryTable<ProductAttribute> _attributes = new MemoryTable<ProductAttribute>();
        private readonly MemoryTable<ProductVariantAttribute> _mappings = new MemoryTable<ProductVariantAttribute>();
        private readonly MemoryTable<ProductVariantAttributeValue> _values = new MemoryTable<ProductVariantAttributeValue>();

        public IList<ProductAttribute> GetAllProductAttributes()
        {
            return _attributes.All().OrderBy(a => a.Name).ToList();
        }

        public ProductAttribute GetProductAttributeById(int productAttributeId)
        {
            return _attributes.GetById(productAttributeId);
        }

        public void InsertProductAttribute(ProductAttribute productAttribute)
        {
            _attributes.Insert(productAttribute);
        }

        public ProductVariantAttribute GetProductVariantAttributeById(int productVariantAttributeId)
        {
            return _mappings.GetById(productVariantAttributeId);
        }

        public void InsertProductVariantAttribute(ProductVariantAttribute productVariantAttribute)
        {
            _mappings.Insert(productVariantAttribute);
        }

        /// <summary>
        /// Empty in this stub, unlike nopCommerce, which saves the mapping through its repository.
        /// </summary>
        public void UpdateProductVariantAttribute(ProductVariantAttribute productVariantAttribute)
        {
        }

        /// <summary>
        /// Deletes the mapping with its values.
        /// </summary>
        public void DeleteProductVariantAttribute(ProductVariantAttribute productVariantAttribute)
        {
            foreach (var value in GetProductVariantAttributeValues(productVariantAttribute.Id))
                _values.Delete(value);
            _mappings.Delete(productVariantAttribute);
        }

        public IList<ProductVariantAttributeValue> GetProductVariantAttributeValues(int productVariantAttributeId)
        {
            return _values.All().Where(v => v.ProductVariantAttributeId == productVariantAttributeId)
                .OrderBy(v => v.DisplayOrder).ToList();
        }

        public void InsertProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue)
        {
            _values.Insert(productVariantAttributeValue);
        }

        /// <summary>
        /// Empty in this stub as well, where nopCommerce saves the value through its repository.
        /// </summary>
        public void UpdateProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue)
        {
        }

        public void DeleteProductVariantAttributeValue(ProductVariantAttributeValue productVariantAttributeValue)
        {
            _values.Delete(productVariantAttributeValue);
        }
    }

    public interface ICategoryService
    {
        IList<Category> GetAllCategories(bool showHidden = false);
        Category GetCategoryById(int categoryId);
        void InsertCategory(Category category);
    }

    public class CategoryService : ICategoryService
    {
        private readonly MemoryTable<Category> _categories = new MemoryTable<Category>();

        public IList<Category> GetAllCategories(bool showHidden = false)
        {
            // showHidden is ignored here and every category comes back, unpublished ones included,
            // unlike nopCommerce, which leaves those out unless showHidden is set.
            return _categories.All();
        }

        public Category GetCategoryById(int categoryId)
        {
            return _categories.GetById(categoryId);
        }

        public void InsertCategory(Category category)
        {
            _categories.Insert(category);
        }
    }

    public static class CategoryExtensions
    {
        /// <summary>
        /// The category's path from its top parent, e.g. "Apparel >> Shirts".
        /// </summary>
        public static string GetFormattedBreadCrumb(this Category category, ICategoryService categoryService, string separator = ">>")
        {
            var names = new List<string>();
            // This stub stops the walk at a name already seen, so two ancestors sharing a name cut
            // the path short; nopCommerce guards against loops by category id instead.
            while (category != null && !names.Contains(category.Name))
            {
                names.Insert(0, category.Name);
                category = categoryService.GetCategoryById(category.ParentCategoryId);
            }
            return string.Join(" " + separator + " ", names);
        }
    }

    public interface IManufacturerService
    {
        IList<Manufacturer> GetAllManufacturers(bool showHidden = false);
        void InsertManufacturer(Manufacturer manufacturer);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly MemoryTable<Manufacturer> _manufacturers = new MemoryTable<Manufacturer>();

        public IList<Manufacturer> GetAllManufacturers(bool showHidden = false)
        {
            // As with categories, showHidden is ignored in this stub, where nopCommerce drops
            // unpublished manufacturers unless it is set.
            return _manufacturers.All();
        }

        public void InsertManufacturer(Manufacturer manufacturer)
        {
            _manufacturers.Insert(manufacturer);
        }
    }
}
