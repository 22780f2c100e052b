namespace MileLio.Commons.Utils
{
    using System;
    using System.Windows;
    using MileLio.Commons.Exceptions;

    public static class ExceptionHandler
    {
        /// <summary>
        /// Shows the exception over the owner window: a business exception by its message alone,
        /// any other with its details.
        /// </summary>
        public static void HandleException(Exception ex, Window owner)
        {
            string text = ex is BusinessException ? ex.Message : ex.ToString();
            MessageBox.Show(owner, text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
