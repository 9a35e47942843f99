/*
 * Checks the small utilities: nTimer's text, LogGui.AppendLog's line format and its behaviour with
 * two writers, and FileUtils turning IO failures into InvalidOperationException. Other tests also
 * append to the log file these tests read, so each log test looks for its own unique entry rather
 * than the last line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using zalbenix;

namespace OvpnFenlebex.Tests
{
    public class UtilTests
    {
        // Read with write sharing, as other tests may be logging at the same moment.
        static string[] LinhasDoLog()
        {
            // The file these tests expect AppendLog to write, under the user's roaming application
            // data.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OVPN Fenlebex", "Logs", "ovpnctl.log");
            using (var leitor = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return leitor.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        /// <summary>
        /// Leading zero units are dropped. For example, 0 h, 2 min and 5 s gives "2 min e 5 s",
        /// with "e" before the last unit.
        /// </summary>
        [Theory]
        [InlineData(1, 2, 5, "1 h, 2 min e 5 s")]
        [InlineData(0, 2, 5, "2 min e 5 s")]
        [InlineData(0, 0, 5, "5 s")]
        public void TimerValorShowsOnlyTheUnitsInUse(int hor, int min, int seg, string esperado)
        {
            using (var timer = new nTimer { Hor = hor, Min = min, Seg = seg })
            {
                Assert.Equal(esperado, timer.Valor());
            }
        }

        [Fact]
        public void AppendLogAddsATimestampedLine()
        {
            string entrada = "teste " + Guid.NewGuid();
            LogGui.AppendLog(entrada);

            // Other tests log at the same time, so the line is looked for rather than taken last.
            string linha = Assert.Single(LinhasDoLog(), l => l.EndsWith(" " + entrada));
            // The timestamp is all that comes before the space and the entry: the line's length
            // minus the entry's length minus one, parsed in the current culture.
            DateTime quando = DateTime.Parse(linha.Substring(0, linha.Length - entrada.Length - 1));
            Assert.True((DateTime.Now - quando).TotalMinutes < 1);
        }

        [Fact]
        public void AppendLogKeepsEveryLineOfTwoThreadsLoggingAtOnce()
        {
            string entrada = "paralelo " + Guid.NewGuid();
            ThreadStart escreve = () => { for (int i = 0; i < 300; i++) LogGui.AppendLog(entrada); };
            var outra = new Thread(escreve);
            outra.Start();
            escreve();
            outra.Join();

            // Two writers of 300 lines each must leave 600 whole lines; a lost or interleaved
            // write would lower the count.
            Assert.Equal(600, LinhasDoLog().Count(l => l.EndsWith(" " + entrada)));
        }

        [Fact]
        public void CopyAndMoveTurnIOExceptionIntoInvalidOperation()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(pasta);
            string origem = Path.Combine(pasta, "a.txt"), copia = Path.Combine(pasta, "b.txt"), movido = Path.Combine(pasta, "c.txt");
            File.WriteAllText(origem, "dados");

            FileUtils.Copy(origem, copia);
            Assert.Equal("dados", File.ReadAllText(copia));
            // Copying onto a file that now exists must fail, which shows that Copy does not
            // overwrite.
            Assert.Throws<InvalidOperationException>(() => FileUtils.Copy(origem, copia));

            FileUtils.Move(copia, movido);
            Assert.False(File.Exists(copia));
            Assert.Equal("dados", File.ReadAllText(movido));
            // Moving onto c.txt, which now exists, must fail in the same way.
            Assert.Throws<InvalidOperationException>(() => FileUtils.Move(origem, movido));

            Directory.Delete(pasta, true);
        }
    }
}
