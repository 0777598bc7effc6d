namespace GalleRa.Tools
{
    // In the order of the 处理方式 combo box: SelectedOperation casts its index.
    enum ImageOperation
    {
        Compress,
        Resize,
        /// <summary>
        /// Convert keeps the source width and height; only the encoding changes.
        /// </summary>
        Convert
    }
}
