// Stand-in for the helper ovpnctl.exe of OVPN Fenlebex, which can't be had here. It is not the
// real helper and opens no tunnel. It works on the folders beside itself in the install folder:
//   certificados/  certificate files (PEM or DER), standing in for the user's certificate store;
//   config/        the profiles, *.ovpn;
//   servidor/      standing in for the server that "update" brings profiles from.
// Its commands print the lines that the client reads, on standard output in code page 1252;
// errors go to standard error as "Error: ..." with a non-zero exit code.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace zalbenix.Stub
{
    public static class Program
    {
        static readonly string Config = Path.Combine(AppContext.BaseDirectory, "config");

        public static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Console.OutputEncoding = Encoding.GetEncoding(1252);
            try
            {
                string comando = string.Join(" ", args.Take(args.Length > 0 && args[0] == "view" ? 2 : 1));
                switch (comando)
                {
                    case "certificates" when args.Length == 1:
                        foreach (X509Certificate2 cert in Certificados())
                            MostrarCertificado(cert);
                        return 0;
                    case "profiles" when args.Length == 1:
                        foreach (string perfil in Perfis(Config))
                            MostrarPerfil(perfil);
                        return 0;
                    case "update" when args.Length == 1:
                        return Atualizar();
                    case "connect" when args.Length == 3:
                        return Conectar(args[1], args[2]);
                    case "view cert" when args.Length == 3:
                        return VerCertificado(args[2]);
                    case "view site" when args.Length == 3:
                        return VerPerfil(args[2]);
                }
                return Erro("uso: ovpnctl certificates | profiles | update | connect <impressão digital> <perfil> | view cert <impressão digital> | view site \"<nome>\"");
            }
            catch (Exception ex)
            {
                return Erro(ex.Message);
            }
        }

        static int Erro(string mensagem)
        {
            Console.Error.WriteLine("Error: " + mensagem);
            return 1;
        }

        static X509Certificate2[] Certificados()
        {
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "certificados"))
                .OrderBy(arquivo => arquivo, StringComparer.Ordinal)
                .Select(X509CertificateLoader.LoadCertificateFromFile).ToArray();
        }

        static X509Certificate2 BuscarCertificado(string impressao)
        {
            return Certificados().FirstOrDefault(cert => cert.Thumbprint.Equals(impressao, StringComparison.OrdinalIgnoreCase));
        }

        static string[] Perfis(string pasta)
        {
            return Directory.GetFiles(pasta, "*.ovpn").OrderBy(arquivo => arquivo, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The client takes the last part of the subject as the CN, so CN goes last.
        /// </summary>
        static void MostrarCertificado(X509Certificate2 cert)
        {
            string[] partes = cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines)
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Console.WriteLine("Requerente: " + string.Join(", ", partes.OrderBy(parte => parte.StartsWith("CN="))));
            Console.WriteLine("Válido até: " + cert.NotAfter.ToString("dd/MM/yyyy HH:mm:ss"));
            Console.WriteLine("Impressão digital: " + cert.Thumbprint);
        }

        static void MostrarPerfil(string perfil)
        {
            string descricao = File.ReadLines(perfil).Select(linha => linha.Trim())
                .Where(linha => linha.StartsWith("#") || linha.StartsWith(";"))
                .Select(linha => linha.TrimStart('#', ';').Trim()).FirstOrDefault() ?? "";
            Console.WriteLine("Nome: " + Path.GetFileNameWithoutExtension(perfil));
            Console.WriteLine("Descrição: " + descricao);
            Console.WriteLine("Caminho: " + perfil);
        }

        /// <summary>
        /// Copies each profile of servidor/ that config/ lacks or holds with other contents.
        /// </summary>
        static int Atualizar()
        {
            Directory.CreateDirectory(Config);
            int atualizados = 0;
            foreach (string origem in Perfis(Path.Combine(AppContext.BaseDirectory, "servidor")))
            {
                string destino = Path.Combine(Config, Path.GetFileName(origem));
                if (File.Exists(destino) && File.ReadAllBytes(destino).SequenceEqual(File.ReadAllBytes(origem)))
                    continue;
                File.Copy(origem, destino, true);
                Console.WriteLine("Perfil atualizado: " + Path.GetFileNameWithoutExtension(origem));
                atualizados++;
            }
            Console.WriteLine(atualizados + " perfil(is) atualizado(s)");
            return 0;
        }

        /// <summary>
        /// Reports the stages of a connection from the certificate and the profile, then stays
        /// "connected" until Ctrl+C.
        /// </summary>
        static int Conectar(string impressao, string caminho)
        {
            X509Certificate2 cert = BuscarCertificado(impressao);
            if (cert == null)
                return Erro("certificado não encontrado: " + impressao);
            if (!File.Exists(caminho))
                return Erro("perfil não encontrado: " + caminho);

            Console.WriteLine("Lendo perfil " + Path.GetFileNameWithoutExtension(caminho));
            string[][] opcoes = File.ReadAllLines(caminho)
                .Select(linha => linha.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Where(partes => partes.Length > 1).ToArray();
            string remoto = opcoes.FirstOrDefault(partes => partes[0] == "remote")?[1];
            string endereco = opcoes.FirstOrDefault(partes => partes[0] == "ifconfig")?[1];
            if (remoto == null)
                return Erro("o perfil não tem remote: " + caminho);

            Console.WriteLine("Verificando certificado " + cert.GetNameInfo(X509NameType.SimpleName, false));
            Console.WriteLine("Iniciando OpenVPN");
            Console.WriteLine("Autenticando em " + remoto);
            if (endereco != null)
                Console.WriteLine("Atribuindo endereço " + endereco);
            Console.WriteLine("Conectado a " + remoto);

            ManualResetEventSlim sair = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; sair.Set(); };
            sair.Wait();
            Console.WriteLine("Saindo");
            Console.WriteLine("Desconectado");
            return 0;
        }

        static int VerCertificado(string impressao)
        {
            X509Certificate2 cert = BuscarCertificado(impressao);
            if (cert == null)
                return Erro("certificado não encontrado: " + impressao);
            MostrarCertificado(cert);
            Console.WriteLine("Emissor: " + cert.Issuer);
            Console.WriteLine("Número de série: " + cert.SerialNumber);
            Console.WriteLine("Válido desde: " + cert.NotBefore.ToString("dd/MM/yyyy HH:mm:ss"));
            return 0;
        }

        static int VerPerfil(string nome)
        {
            string perfil = Path.Combine(Config, nome + ".ovpn");
            if (!File.Exists(perfil))
                return Erro("perfil não encontrado: " + nome);
            MostrarPerfil(perfil);
            foreach (string linha in File.ReadLines(perfil))
                Console.WriteLine(linha);
            return 0;
        }
    }
}
