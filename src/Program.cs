using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

class Program
{
    [STAThread]
    static void Main()
    {
        try
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string installDir = Path.GetFullPath(Path.Combine(localAppData, @"Garrovik\CynoMex\App"));
            string zipPath = Path.Combine(Path.GetTempPath(), "BrividorInstall_" + Guid.NewGuid().ToString("N") + ".zip");

            // 1. Extrair o zip embutido como recurso desta propria aplicacao
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (Stream resourceStream = assembly.GetManifestResourceStream("payload.zip"))
            {
                if (resourceStream == null)
                {
                    MessageBox.Show("Falha: dados do instalador corrompidos.", "CynoMex", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                using (FileStream zipFileStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(zipFileStream);
                }
            }

            // 2. Encerrar processos Node.js da aplicação
            if (Directory.Exists(installDir))
            {
                try
                {
                    Process[] nodeProcs = Process.GetProcessesByName("node");
                    foreach (var p in nodeProcs)
                    {
                        try 
                        { 
                            if (p.MainModule != null && p.MainModule.FileName.Contains("CynoMex"))
                            {
                                p.Kill(); 
                            }
                        } 
                        catch 
                        { 
                        }
                    }
                }
                catch { }
            }

            // 3. Garantir que a pasta de instalação exista
            Directory.CreateDirectory(installDir);

            // 4. Descompactar todo o conteúdo do Zip (incluindo entradas de pastas)
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string extractPath = Path.GetFullPath(Path.Combine(installDir, entry.FullName));
                    
                    // Proteção contra directory traversal attack (Zip Slip)
                    if (extractPath.StartsWith(installDir, StringComparison.OrdinalIgnoreCase))
                    {
                        // Entrada possui nome vazio (é uma pasta) -> Cria a pasta no disco
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(extractPath);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(extractPath));
                            entry.ExtractToFile(extractPath, true);
                        }
                    }
                }
            }
            
            // Limpar arquivo zip temporário
            try { File.Delete(zipPath); } catch { }

            // 5. Executar o script PowerShell de instalação
            string pathPs1 = Path.Combine(installDir, "instalar.ps1");
            ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -File \"" + pathPs1 + "\"");
            psi.WorkingDirectory = installDir;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = false;
            
            Process proc = Process.Start(psi);
            proc.WaitForExit();

            MessageBox.Show("CynoMex instalado com sucesso!\n\nO atalho foi criado na sua Área de Trabalho.", "CynoMex", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro durante a instalação:\n" + ex.Message, "CynoMex", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
