/*
 * Runs the client's helper wrappers (certificate and profile listing, update, connect, view, zip)
 * against the helper and data that InstallFolder lays out once for the whole class. The wrappers
 * raise their events off the test thread. So each test gathers results into a list under a lock
 * and blocks on a ManualResetEvent or WaitForExit, bounded by Espera, before it asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;
using zalbenix;
using Estado = zalbenix.ctlConnect.ovpnState;

namespace OvpnFenlebex.Tests
{
    /// <summary>
    /// The helper's jobs, through the stand-in laid out by InstallFolder. One class, so that
    /// fnMatarProcesso, which ends every ovpnctl, runs alone.
    /// </summary>
    public class HelperTests : IClassFixture<InstallFolder>
    {
        /// <summary>
        /// Ids the helper reports for the two certificates of the test data; Joao is also the
        /// certificate the connect tests use.
        /// </summary>
        const string Joao = "6C0B8D3AF016C9D69F4F7E86D8DB47A35B6E28A1";
        const string Maria = "F7F9C1289252FDEE66805D00036CFB1DF9C00B88";
        /// <summary>
        /// Milliseconds, 20 s per wait, so a helper that never exits fails the test instead of
        /// stalling the run.
        /// </summary>
        const int Espera = 20000;
        readonly InstallFolder instalacao;

        public HelperTests(InstallFolder instalacao)
        {
            this.instalacao = instalacao;
        }

        [Fact]
        public void ListCertGivesEachCertificateThenExits()
        {
            var certs = new List<ovpnCertificate>();
            // Set under the same lock as the list when CertExited fires, so a value of 2 proves
            // both certificates arrived before the exit event; -1 means it never fired.
            int recebidosNaSaida = -1;
            var fim = new ManualResetEvent(false);

            var lista = new ctlListCert();
            lista.CertReceived += (s, e) => { lock (certs) certs.Add(e.cert); };
            lista.CertExited += (s, e) => { lock (certs) recebidosNaSaida = certs.Count; fim.Set(); };
            lista.Run();

            Assert.True(fim.WaitOne(Espera));
            Assert.Equal(2, recebidosNaSaida);
            // Expira is compared as text. The expiry instant is turned to local time, as
            // X509Certificate2.NotAfter reports it, and formatted as the helper prints it, so the
            // test holds in any time zone.
            string expira = new DateTime(2036, 12, 10, 10, 29, 6, DateTimeKind.Utc).ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
            Assert.Equal(new[] { "Joao Silva|" + expira + "|" + Joao, "Maria Souza|" + expira + "|" + Maria },
                certs.Select(c => c.CN + "|" + c.Expira + "|" + c.id));
        }

        [Fact]
        public void UpdateThenListProfilesShowsTheProfileFromTheServer()
        {
            var atualizado = new ManualResetEvent(false);
            var update = new ctlUpdateSite();
            update.UpdateExited += (s, e) => atualizado.Set();
            update.UpdateAll();
            // Profiles are listed only after UpdateExited, because Filial reaches config only when
            // update copies it from the servidor folder.
            Assert.True(atualizado.WaitOne(Espera));

            var perfis = new List<ovpnProfile>();
            var fim = new ManualResetEvent(false);
            var lista = new ctlListProfile();
            lista.ProfileReceived += (s, e) => { lock (perfis) perfis.Add(e.Profile); };
            lista.SiteExited += (s, e) => fim.Set();
            lista.Run();
            Assert.True(fim.WaitOne(Espera));

            // The filter lets other profiles such as Matriz be listed too, but exactly one must be
            // named Filial; its description comes from the file's first comment line.
            ovpnProfile filial = Assert.Single(perfis, p => p.Nome == "Filial");
            Assert.Equal("Filial Recife", filial.Descricao);
            Assert.Equal(Path.Combine(instalacao.Pasta, "config", "Filial.ovpn"), filial.Caminho);
        }

        [Fact]
        public void ConnectReachesConectadoAndFnMatarProcessoEndsIt()
        {
            var estados = new List<Estado>();
            var conectado = new ManualResetEvent(false);
            var saiu = new ManualResetEvent(false);
            var conexao = new ctlConnect();
            conexao.CtlStateChanged += (s, e) =>
            {
                lock (estados) estados.Add(e.TipoEstado);
                if (e.TipoEstado == Estado.Conectado) conectado.Set();
            };
            conexao.Exited += (s, e) => saiu.Set();

            // The install folder's name has a space, so the path must reach the helper quoted.
            conexao.Connect(Joao, Path.Combine(instalacao.Pasta, "config", "Matriz.ovpn"));

            // The helper prints an address stage only when the profile has an ifconfig line, so
            // this sequence and ConIP rely on Matriz.ovpn carrying one.
            Assert.True(conectado.WaitOne(Espera));
            lock (estados)
                Assert.Equal(new[] { Estado.Ocioso, Estado.Ocioso, Estado.Conectando, Estado.Autenticando, Estado.Atribuindo, Estado.Conectado }, estados.ToArray());
            Assert.Equal("10.8.0.6", conexao.ConIP);

            // Once connected, the helper waits for Ctrl+C, so without fnMatarProcesso Exited would
            // never fire.
            conexao.fnMatarProcesso();
            Assert.True(saiu.WaitOne(Espera));
        }

        [Fact]
        public void ConnectWithAnUnknownCertificateEndsInErro()
        {
            var estados = new List<Estado>();
            var saiu = new ManualResetEvent(false);
            var conexao = new ctlConnect();
            conexao.CtlStateChanged += (s, e) => { lock (estados) estados.Add(e.TipoEstado); };
            conexao.Exited += (s, e) => saiu.Set();

            // No certificate has the thumbprint 00, so the helper writes an error and exits with 1
            // before printing any stage.
            conexao.Connect("00", Path.Combine(instalacao.Pasta, "config", "Matriz.ovpn"));

            Assert.True(saiu.WaitOne(Espera));
            Assert.NotEqual(0, conexao.ExitCode);
            lock (estados)
                Assert.Equal(Estado.Erro, estados.Last());
        }

        [Fact]
        public void ViewCertAndViewSiteEndWellOnlyForAKnownId()
        {
            ovpnctl[] conhecidos = { new ctlViewCert(Maria), new ctlViewSite("Matriz") };
            ovpnctl[] desconhecidos = { new ctlViewCert("00"), new ctlViewSite("Nada") };
            // Waited for one at a time; an unknown id makes the helper exit with 1, and a known
            // one with 0.
            foreach (ovpnctl comando in conhecidos.Concat(desconhecidos))
                Assert.True(comando.WaitForExit(Espera));
            Assert.All(conhecidos, comando => Assert.Equal(0, comando.ExitCode));
            Assert.All(desconhecidos, comando => Assert.NotEqual(0, comando.ExitCode));
        }

        [Fact]
        public void ZipProcessPutsTheFileInTheZip()
        {
            string arquivo = Path.Combine(instalacao.Raiz, "ovpnctl.log");
            string zip = Path.Combine(instalacao.Raiz, "logs.zip");
            File.WriteAllText(arquivo, "linha de log");

            var zipProcess = new ZipProcess(zip, arquivo);
            zipProcess.Run();
            Assert.True(zipProcess.WaitForExit(Espera));

            using (ZipArchive arquivoZip = ZipFile.OpenRead(zip))
            {
                ZipArchiveEntry entrada = Assert.Single(arquivoZip.Entries);
                Assert.Equal("ovpnctl.log", entrada.Name);
                using (var leitor = new StreamReader(entrada.Open()))
                    Assert.Equal("linha de log", leitor.ReadToEnd());
            }
        }
    }
}
