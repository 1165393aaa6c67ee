/*
 * Writes rows to a CSV file picked in a Windows Forms save dialog, and probes whether a path can
 * be opened for writing.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using WebCrawler.Tools;
using MessageBox = System.Windows.MessageBox;

namespace WebCrawler.Services
{
    public class ExportService
    {
        /// <summary>
        /// Отображает диалоговое окно для сохранения файла и записывает содержимое файла.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        public void SaveCsv(List<string[]> list, string fileName)
        {
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // which matters because DataService builds database paths from
            // Environment.CurrentDirectory.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";
            saveFileDialog.FileName = fileName;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (var sw = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        foreach (var item in list)
                        {
                            // Every field is quoted, inner quotes are doubled and fields are
                            // joined by semicolons, so fields a and b"c become "a";"b""c". A null
                            // field becomes "".
                            sw.WriteLine("\"" + string.Join("\";\"", item.Select(x => x?.Replace("\"", "\"\""))) + "\"");
                        }
                    }
                }
                catch
                {
                    CustomMessageBox.Show("Файл заблокирован или занят другим процессом.",
                        "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // The list is cleared whether the user saved, cancelled or the write failed.
            list.Clear();
        }

        public bool IsFileWritable(string path)
        {
            try
            {
                // File.OpenWrite creates a missing file, so probing a new path leaves an empty
                // file there. Any exception yields false.
                using var file = File.OpenWrite(path);
                file.Close();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
