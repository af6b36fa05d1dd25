/*
 * Holds the namespace-qualified type names of the popup user controls as strings, one per static
 * field. The fields are static but not readonly, so assigning one changes the name that every
 * later reader sees.
 */
namespace Scanner_OCR_Tool
{
    /// <summary>
    /// 弹出窗口用户控件的完整名字
    /// </summary>
    public static class PopupControlNames
    {
        /// <summary>
        /// 鼠标提示信息
        /// </summary>
        public static string TipMouseWheel = @"Scanner_OCR.Control.TipMouseWheelPopupControl";

        /// <summary>
        /// 保存到相册
        /// </summary>
        public static string SaveAsAlbum = @"Scanner_OCR.Control.SaveAsAlbumPopupControl";

        /// <summary>
        /// 识别进度
        /// </summary>
        public static string RecognizeProgress = @"Scanner_OCR.Control.RecognizeProgressPopupControl";

        /// <summary>
        /// 读取数据进度
        /// </summary>
        public static string ReadDataProgress = @"Scanner_OCR.Control.ReadDataProgressPopupControl";

        /// <summary>
        /// 判断页
        /// </summary>
        public static string Jugdment = @"Scanner_OCR.Control.JugdmentPopupControl";

        /// <summary>
        /// 每个相册照片数量到达上线
        /// </summary>
        public static string AddPhotoLimit = @"Scanner_OCR.Control.AddPhotoLimitPopupControl";

        /// <summary>
        /// 删除相册确认
        /// </summary>
        public static string ComfirmDeleteAlbum = @"Scanner_OCR.Control.ComfirmDeleteAlbumPopupControl";

        /// <summary>
        /// 无法导出
        /// </summary>
        public static string EmptyExport = @"Scanner_OCR.Control.ExportEmptyPopupControl";
        /// <summary>
        /// Full type name of CopyEmptyPopupControl, the copy counterpart of the export name above
        /// it.
        /// </summary>
        public static string EmptyCpoy = @"Scanner_OCR.Control.CopyEmptyPopupControl";
    }
}
