/*
 * Holds one profile's fields as strings. ctlListProfile sets only Nome, Descricao and Caminho, so
 * Servidor and Data stay empty.
 */
namespace zalbenix
{
    public class ovpnProfile
    {
        public string Nome { get; set; }
        public string Caminho { get; set; }
        public string Servidor { get; set; }
        public string Descricao { get; set; }
        public string Data { get; set; }
     

        /// <summary>
        /// All parameters default to an empty string, so no property starts out null.
        /// </summary>
        public ovpnProfile(
            string Nome = "",
            string Caminho = "",
            string Servidor = "",
            string Descricao = "",
            string Data = "" )
        {
            this.Nome = Nome;
            this.Caminho = Caminho;
            this.Servidor = Servidor;
            this.Descricao = Descricao;
            this.Data = Data;
        }
    }
}
