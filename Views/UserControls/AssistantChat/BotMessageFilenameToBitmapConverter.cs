/*
 * Turns a chat message's origin, attached file name, message id and assistant view model into an
 * image for display. Only bot messages get an image. The file is looked up under the assistant's
 * user data folder, in a subfolder named by the message id. If the file cannot be decoded as a
 * bitmap, the icon Windows associates with it is shown instead.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Drawing;
using Shared.Assistant;

namespace Views.UserControls.AssistantChat
{
    class BotMessageFilenameToBitmapConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A first value that is not the Bot origin gives no image. An empty values array skips
            // this check and is rejected by the argument check below.
            if (values.Length > 0 &&
                !(values[0] is MessageContext.Origin && (MessageContext.Origin)values[0] == MessageContext.Origin.Bot))
            {
                return null;
            }

            string fileName;
            Guid messageId;
            ViewModel.AssistantVm assistantVm;

            // Needs at least four values: origin, file name string, Guid id and view model. A
            // missing name or a non-Guid id throws instead of returning null.
            if (values.Length < 4 ||
                ((fileName = values[1] as string) == null) ||
                (!(values[2] is Guid))
            )
            {
                throw new ArgumentException("BotMessageFilenameToBitmap must have Id, FileName, reference to AssistantVm");
            }

            // Look for the file in the assistant directory\id\
            // It only has the file name, not the path
            messageId = (Guid)values[2];
            assistantVm = values[3] as ViewModel.AssistantVm;

            // A missing or wrong-typed view model yields no image rather than an exception.
            if (assistantVm == null)
            {
                return null;
            }

            string filePath = Utility.GetFilePathFromAssistantDirectory(
                    assistantVm.UserDataFolderPath,
                    messageId.ToString(),
                    fileName);

            // When no decoder exists for the file format, BitmapImage throws
            // NotSupportedException, and the file's associated icon at 24 by 24 is used instead.
            try
            {
                return new BitmapImage(new Uri(filePath));
            }
            catch (NotSupportedException)
            {
                return IconUtilities.ToImageSource(new Icon(Icon.ExtractAssociatedIcon(filePath), 24, 24));
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
