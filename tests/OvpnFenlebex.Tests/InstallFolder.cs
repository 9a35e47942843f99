using System;
using System.Diagnostics;
using System.IO;

namespace OvpnFenlebex.Tests
{
    /// <summary>
    /// Lays out "OVPN Fenlebex" in a temporary folder, as the README does: the stand-in helper
    /// (built to stubs/ovpnctl/bin/out) as ovpnctl.exe, the data of tests/data, and Debian's 7z as
    /// 7z.exe; then points ProgramFiles at that folder.
    /// </summary>
    public class InstallFolder : IDisposable
    {
        public string Raiz { get; } = Path.Combine(Path.GetTempPath(), "fenlebex-" + Guid.NewGuid());
        public string Pasta { get; }

        public InstallFolder()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "stubs")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));

            Pasta = Path.Combine(Raiz, "OVPN Fenlebex");
            Copiar(Path.Combine(repo, "stubs", "ovpnctl", "bin", "out"), Pasta);
            File.Move(Path.Combine(Pasta, "ovpnctl"), Path.Combine(Pasta, "ovpnctl.exe"));
            foreach (string dados in Directory.GetDirectories(Path.Combine(repo, "tests", "OvpnFenlebex.Tests", "data")))
                Copiar(dados, Path.Combine(Pasta, Path.GetFileName(dados)));
            Process.Start("ln", "-s /usr/bin/7z \"" + Path.Combine(Pasta, "7z.exe") + "\"").WaitForExit();

            Environment.SetEnvironmentVariable("ProgramFiles", Raiz);
        }

        static void Copiar(string origem, string destino)
        {
            Directory.CreateDirectory(destino);
            foreach (string arquivo in Directory.GetFiles(origem))
                File.Copy(arquivo, Path.Combine(destino, Path.GetFileName(arquivo)));
        }

        public void Dispose()
        {
            Directory.Delete(Raiz, true);
        }
    }
}
