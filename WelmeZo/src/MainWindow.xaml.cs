/*
 * Replaces the files of an installed application with the contents of a ZIP archive while showing
 * progress in a window. The constructor ends any running SelviViaApp processes and takes the
 * archive path from the first argument. If the process lacks the Administrator role, it relaunches
 * itself elevated, and only an elevated instance hooks Loaded. On load, the archive is unpacked
 * into a WelmeZoTemp folder under the user's temp path, and that folder is copied over the
 * directory holding this executable. SelviViaApp.exe is then started from there. Both steps log to
 * text files, report errors in dialogs and rethrow, and the process exits once the load handler
 * finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WelmeZo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Archive path taken from args[0]; it is also the only argument passed on to an elevated
        /// relaunch.
        /// </summary>
        private string zipFilePath;
        /// <summary>
        /// Target folder of the copy: the directory of this process's own executable.
        /// </summary>
        private string applicationPath;
        /// <summary>
        /// Scratch folder under the user's temp path; it is deleted and recreated on every
        /// extraction.
        /// </summary>
        private string tempExtractPath;

        public MainWindow(string[] args = null)
        {
            InitializeComponent();
            statusText.Text = "Preparando actualización...";
            // Runs before the argument check, so SelviViaApp instances are ended even when no
            // archive path was given, and again in each relaunched instance.
            CerrarAplicacion("SelviViaApp");

            if (args != null && args.Length > 0)
            {
                zipFilePath = args[0];
                applicationPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                tempExtractPath = Path.Combine(Path.GetTempPath(), "WelmeZoTemp");

                // A member of Administrators running under UAC without elevation is not reported
                // as in the role, so that case also takes the relaunch path.
                if (!EsAdministrador())
                {
                    ReiniciarComoAdministrador();
                }
                else
                {
                    Loaded += MainWindow_Loaded;
                }
            }
            else
            {
                MessageBox.Show("No se proporcionó la ruta del archivo ZIP.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Exit code 1 marks a missing argument; a finished update exits with 0 from the
                // load handler.
                Environment.Exit(1);
            }
        }

        private void CerrarAplicacion(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The finally block always ends the process, after success or failure alike. A failure
        /// inside a helper can produce up to three dialogs, because each level shows its own
        /// message before rethrowing.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                statusText.Text = "Extrayendo archivos...";
                await ExtractZipAsync(zipFilePath, tempExtractPath);

                statusText.Text = "Copiando archivos...";
                await CopyFilesAsync(tempExtractPath, applicationPath);

                statusText.Text = "Actualización completada.";
                progressBar.Value = 100;

                // The application is launched only after both the extraction and the copy have
                // finished.
                string mainAppPath = Path.Combine(applicationPath, "SelviViaApp.exe");
                if (File.Exists(mainAppPath))
                {
                    Process.Start(mainAppPath);
                }
                else
                {
                    MessageBox.Show("No se encontró la aplicación principal.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error durante la actualización: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Environment.Exit(0);
            }
        }

        private async Task ExtractZipAsync(string zipPath, string extractPath)
        {
            try
            {
                // Clearing an earlier run's folder keeps stale files from being copied along with
                // the new ones.
                if (Directory.Exists(extractPath))
                    Directory.Delete(extractPath, true);

                Directory.CreateDirectory(extractPath);

                // This log sits inside the extraction folder, so the copy step lists it among the
                // files and copies it into the application folder as well.
                string logFile = Path.Combine(extractPath, "log.txt");
                File.WriteAllText(logFile, "Iniciando extracción...\n");

                using (var archive = ZipFile.OpenRead(zipPath))
                {
                    int totalFiles = archive.Entries.Count;
                    int processedFiles = 0;

                    File.AppendAllText(logFile, $"Total de archivos en ZIP: {totalFiles}\n");

                    string extractRoot = Path.GetFullPath(extractPath);
                    if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        extractRoot += Path.DirectorySeparatorChar;

                    // Each entry has its own try block. A failing entry is logged and reported,
                    // and extraction stops.
                    foreach (var entry in archive.Entries)
                    {
                        try
                        {
                            string destinationPath = Path.Combine(extractPath, entry.FullName);
                            destinationPath = Path.GetFullPath(destinationPath);

                            // Rejects entries whose resolved path lands outside the extraction
                            // root, such as names containing "..\". The trailing separator added
                            // to extractRoot above keeps a sibling folder like "WelmeZoTemp2"
                            // from passing this prefix test.
                            if (!destinationPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                                throw new IOException($"La entrada queda fuera de la carpeta de extracción: {entry.FullName}");

                            // An entry with an empty Name is a folder entry, its full name ending
                            // in a separator. It is created but not counted, so with 10 entries of
                            // which 2 are folders the bar stops at 80% here.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                Directory.CreateDirectory(destinationPath);
                                File.AppendAllText(logFile, $"Carpeta creada: {destinationPath}\n");
                                continue;
                            }

                            string destinationDirectory = Path.GetDirectoryName(destinationPath);
                            if (!Directory.Exists(destinationDirectory))
                                Directory.CreateDirectory(destinationDirectory);

                            // The file work runs on the thread pool; the progress lines below run
                            // back on the window's thread, which repaints between files.
                            await Task.Run(() => entry.ExtractToFile(destinationPath, true));
                            processedFiles++;

                            // Integer percentage that truncates: 3 of 8 files gives 300 / 8 = 37.
                            progressBar.Value = (processedFiles * 100) / totalFiles;
                            statusText.Text = $"({(processedFiles * 100) / totalFiles}%) {entry.FullName}";
                            File.AppendAllText(logFile, $"Archivo extraído: {destinationPath}\n");
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = $"Error al procesar {entry.FullName}: {ex.Message}\n";
                            File.AppendAllText(logFile, errorMessage);
                            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            // Rethrowing stops the loop at the first failing entry, and the outer
                            // catch then reports the failure once more.
                            throw;
                        }
                    }

                    File.AppendAllText(logFile, "Extracción completa.\n");
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $"Error general: {ex.Message}\n";
                File.AppendAllText(Path.Combine(extractPath, "log.txt"), errorMessage);
                MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        private async Task CopyFilesAsync(string sourcePath, string destinationPath)
        {
            try
            {
                // Returns normally after the message rather than throwing, so the caller carries
                // on as if the copy had succeeded.
                if (!Directory.Exists(sourcePath))
                {
                    MessageBox.Show("La carpeta de origen no existe.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (!Directory.Exists(destinationPath))
                    Directory.CreateDirectory(destinationPath);

                // The copy log is written into the application folder itself.
                string logFile = Path.Combine(destinationPath, "copy_log.txt");
                File.WriteAllText(logFile, "Iniciando copia de archivos...\n");

                // Lists every file under the source tree. Each returned path begins with
                // sourcePath, and the relative path below relies on that.
                var files = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories);
                int totalFiles = files.Length;
                int processedFiles = 0;

                File.AppendAllText(logFile, $"Total de archivos a copiar: {totalFiles}\n");

                // Files with these names are matched case-insensitively and skipped, so any files
                // of those names in the target folder are left as they are.
                string[] excludedFiles = { "WelmeZo.pdb", "WelmeZo.exe.config", "WelmeZo.exe" };

                foreach (var filePath in files)
                {
                    try
                    {
                        string fileName = Path.GetFileName(filePath);

                        if (excludedFiles.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                        {
                            File.AppendAllText(logFile, $"Omitido: {fileName}\n");
                            continue;
                        }

                        // The +1 skips the separator after the source root. Example: source
                        // C:\Temp\WelmeZoTemp with file C:\Temp\WelmeZoTemp\lib\a.dll gives
                        // lib\a.dll, which then maps to the same relative place under the target.
                        string relativePath = filePath.Substring(sourcePath.Length + 1);
                        string destinationFilePath = Path.Combine(destinationPath, relativePath);

                        string destinationDirectory = Path.GetDirectoryName(destinationFilePath);
                        if (!Directory.Exists(destinationDirectory))
                            Directory.CreateDirectory(destinationDirectory);

                        // Clearing attributes first lets a read-only target be deleted instead of
                        // failing the delete.
                        if (File.Exists(destinationFilePath))
                        {
                            File.SetAttributes(destinationFilePath, FileAttributes.Normal);
                            File.Delete(destinationFilePath);
                        }

                        await Task.Run(() => File.Copy(filePath, destinationFilePath, true));
                        File.AppendAllText(logFile, $"Copiado: {destinationFilePath}\n");
                        processedFiles++;

                        progressBar.Value = (processedFiles * 100) / totalFiles;
                        statusText.Text = $"({(processedFiles * 100) / totalFiles}%) {Path.GetFileName(filePath)}";
                    }
                    catch (UnauthorizedAccessException)
                    {
                        string errorMessage = $"Sin permisos para copiar: {filePath}\n";
                        File.AppendAllText(logFile, errorMessage);
                        MessageBox.Show(errorMessage, "Error de permisos", MessageBoxButton.OK, MessageBoxImage.Warning);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = $"Error al copiar {filePath}: {ex.Message}\n";
                        File.AppendAllText(logFile, errorMessage);
                        MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        throw;
                    }
                }

                File.AppendAllText(logFile, "Copia completada.\n");
            }
            catch (Exception ex)
            {
                string errorMessage = $"Error general: {ex.Message}\n";
                File.AppendAllText(Path.Combine(destinationPath, "copy_log.txt"), errorMessage);
                MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Checks the role on the current process token, which is what decides whether the update
        /// can write to the application folder.
        /// </summary>
        private bool EsAdministrador()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The runas verb with shell execute shows the UAC elevation prompt. The archive path is
        /// quoted so that spaces in it stay within a single argument.
        /// </summary>
        private void ReiniciarComoAdministrador()
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Verb = "runas",
                Arguments = $"\"{zipFilePath}\"",
                UseShellExecute = true
            };

            try
            {
                Process.Start(startInfo);
                // After the elevated copy starts, this unelevated instance shuts down without
                // running the update itself.
                Application.Current.Shutdown();
            }
            catch
            {
                MessageBox.Show("Se requieren permisos de administrador para continuar.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }
        }
    }
}
