namespace skfp.update.Properties
{
    /// <summary>
    /// 强类型资源类，用于查找本地化的字符串等（Properties\Resources.resx）。
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("skfp.update.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap Wait
        {
            get
            {
                object obj = ResourceManager.GetObject("Wait", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
