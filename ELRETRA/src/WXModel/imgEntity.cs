namespace WXModel
{
    /// <summary>
    /// 图片参数
    /// </summary>
    public class imgEntity
    {
        /// <summary>
        /// appSettings key of the picture folder
        /// </summary>
        public const string picpath_par_name = "picpath";
        public const string picture_path_split_code = "/";
        public const string picture_define_form = ".jpg";
    }
}
