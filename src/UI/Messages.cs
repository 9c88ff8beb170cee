/*
 * Shows the given text in a Windows Forms information dialog with a fixed caption and a single OK
 * button.
 */
namespace Speckle.Desktop.Services.UI;

public static class Messages
{
  public static void Show(string message)
  {
    System.Windows.Forms.MessageBox.Show(
      message,
      "Speckle Desktop Services",
      System.Windows.Forms.MessageBoxButtons.OK,
      System.Windows.Forms.MessageBoxIcon.Information
    );
  }
}
