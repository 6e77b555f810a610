namespace Lantavik.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Threading;
    using Lantavik.Models;
    using Category = Lantavik.Models.Categories.Category;
    using TopCategory = Lantavik.Models.Categories.TopCategory;

    public class CategoryController
    {
        static CategoryController instance = new CategoryController();
        private List<List<CategoryItem>> categoryItems = new List<List<CategoryItem>>();
        public CategoryController()
        {
            this.SelectedIndex = -1;
        }
        
        public static CategoryController Instance
        {
            get
            {
                return instance;
            }
        }

        public class CategoryItem
        {
            public CategoryItem(Category c, int index)
            {
                this.Id = c.Id;
                this.Name = c.Name;
                this.Index = index;
            }

            public int Id { get; private set; }

            public string Name { get; private set; }

            public int Index { get; private set; }
        }

        public int AroundSelectedIndex { get; set; }

        public int SelectedIndex { get; set; }

        public int SelectedCategory { get; set; }

        public List<CategoryItem> GetCategories(int parentIndex)
        {
            return categoryItems[parentIndex];
        }

        public void Load()
        {
            List<TopCategory> categories = Categories.TopCategories;
            int currentIndex = 0;
            for (int i = 0; i < 7; ++i)
            {
                List<CategoryItem> temps = new List<CategoryItem>();
                temps.Add(new CategoryItem(new Category(i + 1, "全部分类"), ++currentIndex));
                foreach (Category temp in categories[i].Children)
                {
                    temps.Add(new CategoryItem(temp, ++currentIndex));
                }
                categoryItems.Add(temps);
            }
            LastIndex = currentIndex + 1;
        }

        public int LastIndex { get; private set; }
    }
}
