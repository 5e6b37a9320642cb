namespace CloudConnector.Controls
{
    /// <summary>
    /// Results of EDMessageBox.Show.
    /// </summary>
    public static class ShowMessageResult
    {
        /// <summary>
        /// The right-hand button of two, the second one.
        /// </summary>
        public const int Right = 1;
    }
}
