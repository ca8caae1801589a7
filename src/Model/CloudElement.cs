namespace EvdaZo.Model
{
    public class Route
    {
        /// <summary>
        /// 编辑链接
        /// </summary>
        public string edit { get; set; }

        /// <summary>
        /// 预览链接
        /// </summary>
        public string preview { get; set; }

        /// <summary>
        /// 图片链接
        /// </summary>
        public string image { get; set; }

        /// <summary>
        /// 指定页面语言查找
        /// </summary>
        public string pageLang { get; set; }
    }

    /// <summary>
    /// Holds one cloud element's id, name and links. The constructor fills route, so a new instance
    /// never starts with a null route.
    /// </summary>
    public class CloudElement
    {

        public CloudElement()
        {
            // Reading route.edit on a fresh instance works without a null check. A deserializer
            // that sets route to null can still undo this.
            this.route = new Route();
        }

        public int id { get; set; }

        /// <summary>
        /// 云元件名称
        /// </summary>
        public string name { get; set; }

        public Route route { get; set; }
    }
}
