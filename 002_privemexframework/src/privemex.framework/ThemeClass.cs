namespace Privemex.Framework
{
    /// <summary>
    /// Classe dei Colori dei Temi
    /// </summary>
    public class ThemeClass
    {
        /// <summary>
        /// Numero del tema
        /// </summary>
        public int Id;
        /// <summary>
        /// Nome del tema come preferenze
        /// </summary>
        public string Name;
        /// <summary>
        /// Colore dello sfondo della finestra e applicazione.
        /// Viene usato della Griglia, popup, menu, etc.
        /// </summary>
        public System.Windows.Media.Color ApplicationBackground;
        /// <summary>
        /// Colore di sottofondo della finestra di testo
        /// </summary>
        public System.Windows.Media.Color WindowBackground;
        /// <summary>
        /// Colore del testo normale
        /// </summary>
        public System.Windows.Media.Color WindowForeground;
        /// <summary>
        /// Colore del testo negativo
        /// </summary>
        public System.Windows.Media.Color WindowForegroundNegative;
        /// <summary>
        /// Colodo del Vetro della finestra, muove, messaggi
        /// </summary>
        public System.Windows.Media.Color AccentColor1;
        /// <summary>
        /// Colore del Vetro, Finestra
        /// </summary>
        public System.Windows.Media.Color AccentColor2;
        /// <summary>
        /// Colore Bordi, Muove on Mouse Over
        /// </summary>
        public System.Windows.Media.Color AccentColor3;
        /// <summary>
        /// Costruttore per preferenze di Default
        /// </summary>
        public ThemeClass()
        {

        }
    }
}
