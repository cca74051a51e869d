using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Data;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Input;   

namespace Privemex.Framework
{
    /// <summary>
    /// Classe che gestisce tutti i tipi di Messaggistica
    /// </summary>
    public class IdeaMessage
    {

        /// <summary>
        /// Gestisce la schermata per imput dell'utente in formato *.Scan
        /// </summary>
        private InputBoxForm ib;
        /// <summary>
        /// Gestisce la schermata di messaggi MessageBox
        /// </summary>
        private MessageBoxForm mb;
        /// <summary>
        /// Gestisce la schermata di Conferma, SI o NO
        /// </summary>
        private ConfirmationForm cf;
        /// <summary>
        /// Gestisce la schermata di selezione da DataReader
        /// </summary>
        private SelectorWindow selector;
        /// <summary>
        /// Gestisce la schermata di selezione da DataTable o Materia su Stored Procedures
        /// </summary>
        private SelectorWindow selector2;
        /// <summary>
        /// Proprietà binging dell'Id che il form di selezione può restituire
        /// quando si seleziona un record senza premere Ok sul form stesso
        /// </summary>
        protected internal static int SelectorRetId;
        /// <summary>
        /// Proprietà binding del Nome che il form di selezione può restituire
        /// quando si seleziona un record senza premere Ok sul form stesso
        /// </summary>
        protected internal static string SelectorRetName;
        /// <summary>
        /// Proprietà che contine il valore calcolato su InputBoxForm
        /// </summary>
        protected internal static string inputBoxReturn = "";
       /// <summary>
       ///  Proprietà che contine il valore calcolato su ConfirmationForm
       /// </summary>
        protected internal static bool confirmationReturn = false;
       /// <summary>
       /// Propeità interna che contiene i riferimenti ai punti sullo schermo
       /// delle finestre di tipo Balloon
       /// </summary>
        private static List<BalloonWindows> ballons = new List<BalloonWindows>();
        /// <summary>
        /// Proprietà interna che contiene il valore del SelectId del SelectorWindow
       /// </summary>
        protected internal static int SelectReturn = -1;
        /// <summary>
        /// Evento Aggiuntivo del message Box per messaggi di tipo Questione che necessitano di conferma
        /// </summary>
        /// <param name="OperationId"></param>
        /// <param name="Cancel"></param>
        public delegate void BalloonPositiveButtonClick(int OperationId,out bool Cancel);
        /// <summary>
        /// Evento Aggiuntivo del message Box per messaggi di tipo Questione che necessitano di conferma
        /// </summary>
        /// <param name="OperationId"></param>
        /// <param name="Cancel"></param>
        public delegate void BalloonNegativeButtonClick(int OperationId, out bool Cancel);
        /// <summary>
        /// Enumerato per le icone disponibili
        /// </summary>
        public enum DialogIcons
        {
            /// <summary>
            /// Quando si sta dando una inforazione, utile per dare delle notifiche
            /// </summary>
            info,
            /// <summary>
            /// Messaggio di tipo Congerma con SI o NO
            /// </summary>
            question,
            /// <summary>
            /// Messaggio di attenzione per avertire l'utente in modo da richiamare la sua attenzione
            /// </summary>
            attention,
            /// <summary>
            /// Messaggio per Eccezioni
            /// </summary>
            error
        }
        /// <summary>
        /// Evento Aggiuntivo del message Box per messaggi di tipo Questione che necessitano di conferma
        /// </summary>
        public event BalloonPositiveButtonClick _OnBalloonPositiveButtonClick;
        /// <summary>
        /// Evento Aggiuntivo del message Box per messaggi di tipo Questione che necessitano di conferma
        /// </summary>
        public event BalloonNegativeButtonClick _OnBalloonNegativeButtonClick;
        /// <summary>
        /// Funzione che permette di mostrare sullo schermo dei messagi che si richiiudono automaticimente,
        /// utilissimo per messagi di notifica all'utente, puo contenere bottoni Aggiuntivi per messaggi di tipo 
        /// questione in caso di ristrettezza di tempo, per esempio per una email in arrivo che vuoi controllare subito
        /// </summary>
        /// <example>
        /// Esempio di Notifica
        /// <code> 
        ///  ideaMessage.BalloonNotify("SALVATAGGIO", "Dati salvati con successo", 1);
        /// </code>
        ///  
        /// Esempio con bottone pulsanti:
        /// <code>
        ///   ideaMessage = new IdeaMessage();
        ///   ideaMessage._OnBalloonPositiveButtonClick += IdeaMessage__OnBalloonPositiveButtonClick;
        ///   ideaMessage._OnBalloonNegativeButtonClick += IdeaMessage__OnBalloonNegativeButtonClick;
        ///   ideaMessage.BalloonNotify("PROVA CONFERMA", "Hai qualche minuto?",0,IdeaMessage.DialogIcons.question, System.Windows.Media.Colors.DarkGreen,null,true,"Yes","No",1);
        /// </code>
        ///        </example>
        /// <param name="title">Titolo del Messaggio</param>
        /// <param name="message">Testo del messaggio</param>
        /// <param name="autoCloseTimeoutInSeconds">Secondi dopo i quali il messaggio si chiude automaticamente</param>
        /// <param name="icon">Icona del messaggio</param>
        /// <param name="backColor">Colore in basso del messaggio</param>
        /// <param name="parentWindow">Finestra padre di dove viene richiamato il messaggio</param>
        /// <param name="showPositiveNegativeButtons">Mostrare anche i bottoni</param>
        /// <param name="positiveCaption">Testo del bottone Positive</param>
        /// <param name="negativeCaption">Testo del bottone Negativo</param>
        /// <param name="operationId">Id dell'operazione da associargli</param>
        public void BalloonNotify(string title, string message, int autoCloseTimeoutInSeconds = 0, DialogIcons icon = DialogIcons.info, Color? backColor = null, Window parentWindow = null, bool showPositiveNegativeButtons = false, string positiveCaption = "positive", string negativeCaption = "negative", int operationId = 0)
        {
            Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
            {
                //Controllo che non esistano messaggi uguali
                BalloonWindows repeatedBalloon = null;
                foreach (var item in ballons)
                {
                    if (item.MessageText.Text == message && item.TitleText.Text == title && item._OperationId == operationId)
                        repeatedBalloon = item;
                }

                if (repeatedBalloon != null)
                    repeatedBalloon.Close();

                //Guardo dove sono
                UIElement backFocusedElement = Keyboard.FocusedElement as UIElement;

                //Creo la Schermata
                BalloonWindows ballon = new BalloonWindows();

                //Setto Colori
                var bColor1 = (Color)(backColor == null ? Colors.Black : backColor);
                ballon.GradientBorder.Background = new LinearGradientBrush(bColor1, bColor1.ToModifiedColor(0.35F), new Point(0.5, 0), new Point(0.5, 1));
                ballon.CloseButton.Fill = bColor1.ToModifiedColor(0.5F).ToBrush();                

                //Caricamento Bottoni
                if (showPositiveNegativeButtons)
                {
                    ballon._OperationId = operationId;
                    Button positiveButton = new Button()
                    {
                        Content = positiveCaption,
                        Width = 140,
                        Height = 42,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                    Button negativeButton = new Button()
                    {
                        Content = negativeCaption,
                        Width = 60,
                        Height = 42,
                        IsCancel = true
                    };
                    RoutedEventHandler positiveEvent = null;
                    RoutedEventHandler negativeEvent = null;
                    positiveEvent = (s1, e1) =>
                                    {
                                        bool cancel = false;
                                           _OnBalloonPositiveButtonClick?.Invoke(ballon._OperationId, out cancel);
                                        if (!cancel)
                                        {
                                            positiveButton.Click -= positiveEvent;
                                            ballon.Close();
                                        }
                                    };
                    negativeEvent = (s1, e1) =>
                                    {
                                        bool cancel = false;
                                         _OnBalloonNegativeButtonClick?.Invoke(ballon._OperationId, out cancel);
                                        if (!cancel)
                                        {
                                            negativeButton.Click -= negativeEvent;
                                            ballon.Close();
                                        }
                                    };
                    positiveButton.Click += positiveEvent;
                    negativeButton.Click += negativeEvent;
                    ballon.ButtonsPanel.Children.Add(positiveButton);
                    ballon.ButtonsPanel.Children.Add(negativeButton);
                    ballon.ButtonsPanel.Visibility = Visibility.Visible;
                }

                //Guardo la Finestra più probabile di generazione del messaggio
                if (parentWindow == null)
                    parentWindow = Application.Current.MainWindow;

                //Caricamento Icona
                switch (icon)
                {
                    case DialogIcons.info:
                        ballon.iconImage.Source = Engines.GetImageSourceFromResource("info.png");
                        break;
                    case DialogIcons.error:
                        ballon.iconImage.Source = Engines.GetImageSourceFromResource("error.png");
                        break;
                    case DialogIcons.question:
                        ballon.iconImage.Source = Engines.GetImageSourceFromResource("question.png");
                        break;
                    case DialogIcons.attention:
                        ballon.iconImage.Source = Engines.GetImageSourceFromResource("attention.png");
                        break;
                }

                //Sposto la posizione dello schermo
                double deltaW = 0;
                foreach (var item in ballons)
                    deltaW += item.Height;

                //Posize lo schermo nell'angolo in basso a destra
                ballon.Top = (System.Windows.SystemParameters.WorkArea.Height) - ballon.Height - deltaW;
                ballon.Left = System.Windows.SystemParameters.WorkArea.Width - ballon.Width;

                Timer t = new Timer();
                t.Elapsed += (s1, e1) =>
                {
                    Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                    {
                        ballon.Close();
                    }, DispatcherPriority.Normal);
                };

                ballon.Closed += (s1, e1) =>
                {
                    bool rem = false;
                    foreach (var item in ballons)
                    {
                        if (item == ballon)
                            rem = true;
                        else
                        {
                            if (rem)
                                item.Top += ballon.Height;
                        }
                    }
                    ballons.Remove(ballon);
                };

                //Temporizzo lo schermo
                if (autoCloseTimeoutInSeconds > 0)
                {
                    t.AutoReset = false;
                    t.Interval = autoCloseTimeoutInSeconds * 1000;
                    t.Start();
                }

                //Setto le scritte
                ballon.TitleText.Text = title;
                ballon.MessageText.Text = message;

                //Cotroll per la chiusura automatica da parte del genitore
                ballons.Add(ballon);
                ballon.Show();
                if (parentWindow != null)
                {
                    parentWindow.Closed += (s1, e1) => { ballon.Close(); };
                }
                if (backFocusedElement != null)
                    backFocusedElement.Focus();
            }
            , DispatcherPriority.Normal);
        }

        
        /// <summary>
        /// Richiede l'inserimento di un testo
        /// <example>
        /// <code>
        /// string input = iMessage.InputBox("Immettere il TextBox", "Default", RulesEnum.numbers_Double);
        /// 
        /// if (input != "")
        ///         textBox1.Text = input.ToString();
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="message">Testo del messaggio</param>
        /// <param name="defaultValue">Testo di default</param>
        /// <param name="textBoxRule">Regola della produzione del Testo</param>
        /// <param name="MaxLength">Massima lunghezza del Testo</param>
        /// <returns>Testo interno</returns>
        public string InputBox(string message, string defaultValue = "", RulesEnum textBoxRule = RulesEnum.String, int MaxLength = 100)
        {
            ib = new InputBoxForm();
            ib.MessageText.Text = message;
            ib.InputText._Rule = textBoxRule;
            ib.InputText.MaxLength = MaxLength;
            ib.InputText.Text = defaultValue;
            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(InputBoxForm))
                {
                    ib.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }
            ib.ShowDialog();
            if (inputBoxReturn.ToString().Length > 0)
                return inputBoxReturn;
            else
                return "";
        }
        /// <summary>
        /// Ritorna un messaggio verso l'utente
        /// <example>
        /// <code>
        /// iMessage.MessageBox("Salvataggio Fatture terminato", _TIMEOUT_MESSAGEBOX);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="message">Corpo del Messaggio</param>
        /// <param name="closureTimeout">Timeout Chiusura Automatica</param>
        public void MessageBox(string message, int closureTimeout = 10)
        {
            
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => {
                mb = new MessageBoxForm();
                mb.timeOut = closureTimeout;
                mb.MessageText.Text = message;
                try
                {
                    if (Application.Current.MainWindow.GetType() != typeof(MessageBoxForm))
                    {
                        mb.Owner = System.Windows.Application.Current.MainWindow;
                    }
                }
                catch { }
                mb.ShowDialog();
            }));
        }

        /// <summary>
        /// Ritorna un messaggio verso l'utente con la sua icona
        /// </summary>
        /// <param name="message">Corpo del Messaggio</param>
        /// <param name="icon">Icona del messaggio</param>
        /// <param name="closureTimeout">Timeout Chiusura Automatica</param>
        public void MessageBox(string message, DialogIcons icon, int closureTimeout = 10)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => {
                mb = new MessageBoxForm();
                mb.timeOut = closureTimeout;
                mb.MessageText.Text = message;
                mb.IconImage.Source = Engines.GetImageSourceFromResource(icon.ToString() + ".png");
                mb.IconImage.Visibility = Visibility.Visible;
                try
                {
                    if (Application.Current.MainWindow.GetType() != typeof(MessageBoxForm))
                    {
                        mb.Owner = System.Windows.Application.Current.MainWindow;
                    }
                }
                catch { }
                mb.ShowDialog();
            }));
        }

        /// <summary>
        /// Mostra un messaggio di conferma con tasti Si o No.
        /// </summary>
        /// <example>
        /// <code>
        /// if (privemexMessage.Confirm("Confermi l'operazione?")
        /// </code>
        /// </example>
        /// <param name="message">Messaggio di conferma Messagio</param>
        /// <param name="focusOnYes">Mette il Focus sulla risposta Si</param>
        /// <returns></returns>
        public bool Confirm(string message, bool focusOnYes = false)
        {
            cf = new ConfirmationForm();
            cf.MessageText.Text = message;
            if (focusOnYes)
                cf.YesButton.Focus();
            else
                cf.NoButton.Focus();
            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(ConfirmationForm))
                {
                    cf.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }
            cf.ShowDialog();
            return confirmationReturn;
        }


        /// <summary>
        /// Gestisce la Sala di attesa mentre un thread elabora dei dati
        /// <example>
        /// <code>
        ///  privemex.Message.PleasewaitShow((p) => {
        ///     LoadData();
        /// }, (p) => { 
        ///      EventGridRefresh(); 
        /// }, (p) => { 
        ///      buttonLoad.IsEnabled = true;
        /// }, StatusMessage: "Caricamento Documenti In Corso",
        /// IsCancelable: true,
        /// ShowProgressBar: false);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="TaskToDo">Procedura da Eseguire lunga, da eseguire obbligatoriamente su Thread esterno</param>
        /// <param name="OnComplete">Procedura quando sono finiti Rami</param>
        /// <param name="OnCancel">Procedura quando si Cancella</param>
        /// <param name="StatusMessage">Messaggio da mostare durante l'operazione</param>
        /// <param name="IsCancelable">Se l'operazione è cancellabile</param>
        /// <param name="ShowProgressBar">Se mostrare una barra di avanzamento</param>
        /// <param name="ProgressBarMaximum">Dimensione Massima del Contatore</param>
        public void PleasewaitShow(Action<PleaseWaitWindow> TaskToDo, Action<PleaseWaitWindow> OnComplete = null, Action<PleaseWaitWindow> OnCancel = null, string StatusMessage = "", bool IsCancelable = false, bool ShowProgressBar = false, int ProgressBarMaximum = 100)
        {
            Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
            {
                PleaseWaitWindow waitWindow = new PleaseWaitWindow();

                waitWindow.Progress.Maximum = ProgressBarMaximum;
                if (IsCancelable == false)
                    waitWindow.CancelButton.Visibility = Visibility.Collapsed;
                if (ShowProgressBar == false)
                    waitWindow.Progress.Visibility = Visibility.Collapsed;

                waitWindow.StatusText.Text = StatusMessage;
                waitWindow.TaskToDO = TaskToDo;
                if (OnComplete != null)
                    waitWindow.OnComplete = OnComplete;
                if (OnCancel != null)
                    waitWindow.OnCancel = OnCancel;
                waitWindow.Start();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Mostra una lista di record da associare alla variazione di una propietà di una classe
        /// partendo da un IBrowserable, metodo veloce per mostrare la selezione di liste di record
        /// partendo da una classi derivate da IBrowserable
        /// <example>
        /// <code>
        ///  var irb = ((ClienteClass)rules);
        ///  int idap;
        ///  if (privemex.Message.Selector(irb.TendinaBrowserable(), "Seleziona", out idap))
        ///      irb._Id = idap;
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="values">IBrowserable</param>
        /// <param name="Title">Titolo della finestra</param>
        /// <param name="SelectIDReturn">Id Selezionato di Ritorno</param>
        /// <param name="SelectedNameReturn">Nome Selezionato di Ritorno</param>
        /// <param name="SelectedID">Id di Default</param>
        /// <returns>La procedura tornerà True se sono stati selezionati dei valori, altrimenti false</returns>
        public bool Selector(List<IBrowserable>  values, string Title, out int SelectIDReturn,out string SelectedNameReturn, int SelectedID = 0)
        {
            selector = new SelectorWindow();
            selector.Title = Title.Translate();

            SelectorRetId = 0;
            SelectorRetName = "";

            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            if (selector.LoadCategories(values, SelectedID))
            {
                if(SelectorRetId != 0)
                {
                    SelectIDReturn = SelectorRetId;
                    SelectedNameReturn = SelectorRetName;
                    return true;
                }else
                {

                    selector.ShowDialog();
                    if (SelectorRetId == 0)
                    {
                        SelectIDReturn = 0;
                        SelectedNameReturn = "";
                        return false;
                    }
                    else
                    {
                        SelectIDReturn = SelectorRetId;
                        SelectedNameReturn = SelectorRetName;
                        return true;
                    }
                }
               
            }
            else
            {
                SelectIDReturn = 0;
                SelectedNameReturn = "";
                return false;
            }
        }

        /// <summary>
        /// Per caricare valori da una Lista di Stringhe
        /// <example>
        /// <code>
        /// List<string> strings = new List<string>();
        /// strings.Add("Uno");
        /// strings.Add("Due");
        /// if (privemex.Message.Selector(strings, "Seleziona", out idap))
        ///      MessageBox.Show(idap.ToString() + " - " + strings[idap]);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="values">List<string></param>
        /// <param name="Title">Titolo finestra</param>
        /// <param name="SelectIDReturn">Id Selezionato</param>
        /// <returns></returns>
        public bool Selector(List<string> values, string Title, out int SelectIDReturn)
        {
            selector2 = new SelectorWindow();
            SelectReturn = -1;
            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector2.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            selector2.ListGrid._AddColumn("select", "select", 200,  ColumnDataTypesEnum.String, TextAlignment.Left);
            selector2.ListGrid._AddColumn("index", "Index", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            selector2.ListGrid._Rows = values.Count;
            int i = 0;
            foreach (string st in values)
            {
                selector2.ListGrid._SetCellValue(i, 0, st);
                selector2.ListGrid._SetCellValue(i, 1, i.ToString());
                i++;
            }
            selector2.Title = Title.Translate();
            selector2.ShowDialog();
            SelectIDReturn = SelectReturn;
            if (SelectReturn == -1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Per caricare valori da un Enum
        /// <example>
        /// <code>
        /// if (privemex.Message.Selector(StatoAccessoEnum.Attesa, "Seleziona", out idap))
        ///    MessageBox.Show(idap.ToString() + " - " + StatoAccessoEnum.Attesa.ToString());
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="EnumValues">Id generico tipo Enum</param>
        /// <param name="Title">Titolo</param>
        /// <param name="SelectIDReturn">Id selezionato</param>
        /// <returns></returns>
        public bool Selector(Enum EnumValues, string Title, out int SelectIDReturn)
        {
            selector2 = new SelectorWindow();
            SelectReturn = -1;
            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector2.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            String[] enums = Enum.GetNames(EnumValues.GetType());
            selector2.ListGrid._AddColumn("select", "select", 200, ColumnDataTypesEnum.String, TextAlignment.Left);
            selector2.ListGrid._AddColumn("index", "Index", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            selector2.ListGrid._Rows = enums.Length;
            for (int i = 0; i < enums.Length; i++)
            {
                selector2.ListGrid._SetCellValue(i, 0, enums[i].Translate());
                int value = (int)Enum.Parse(EnumValues.GetType(), enums[i]);
                selector2.ListGrid._SetCellValue(i, 1, value.ToString());
            }
            selector2.Title = Title.Translate();
            selector2.ShowDialog();
            SelectIDReturn = SelectReturn;
            if (SelectReturn == -1)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Riempe il form di selezione con i dati presi da Stored Procedures o materializzate
        /// <example>
        /// 
        /// var irb = ((ClienteClass)rules);
        /// int idap;
        /// if (privemex.Message.Selector(DataSource, "CLIENTI", out idap))
        ///     irb._Id = idap;
        /// 
        /// </example>
        /// </summary>
        /// <param name="DataSource">Connessione Database</param>
        /// <param name="BrowserIdentifier">Querystring del Tipo di Dato Richiesto</param>
        /// <param name="DataTableToUseOnTheFly">Se non vuoto il riempimento del Table viene fatto da quello</param>
        /// <param name="SelectedID">Id di default</param>
        /// <param name="ExcludedIDs">Ids da Escludere</param>
        /// <param name="SelectIDReturn">Id Selezionato</param>
        /// <param name="SelectedNameReturn">Nome Selezionato</param>
        /// <param name="GetOnlyOneId">Chiude la Finestra di Selezione restituendo un Ryecord Univoco</param>
        /// <param name="ResultSelectFilter">Filtro ma non da SQL, ma di Selezione dati dentro la Finestra di Selezione</param>
        /// <returns></returns>
        public bool Selector(IdeaDataSourceClass DataSource, string BrowserIdentifier, out int SelectIDReturn, out string SelectedNameReturn, DataTable DataTableToUseOnTheFly = null, int SelectedID = 0, List<int> ExcludedIDs = null, int GetOnlyOneId = 0, string ResultSelectFilter = "")
        {
            selector = new SelectorWindow();
         
            SelectorRetId = 0;
            SelectorRetName = "";

            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            if (selector.LoadCategories(DataSource, BrowserIdentifier, DataTableToUseOnTheFly, SelectedID, ExcludedIDs, GetOnlyOneId, ResultSelectFilter))
            {
                if (SelectorRetId != 0)
                {
                    SelectIDReturn = SelectorRetId;
                    SelectedNameReturn = SelectorRetName;
                    return true;
                }
                else
                {

                    selector.ShowDialog();
                    if (SelectorRetId == 0)
                    {
                        SelectIDReturn = 0;
                        SelectedNameReturn = "";
                        return false;
                    }
                    else
                    {
                        SelectIDReturn = SelectorRetId;
                        SelectedNameReturn = SelectorRetName;
                        return true;
                    }
                }
            }
            else
            {
                SelectIDReturn = 0;
                SelectedNameReturn = "";
                return false;
            }
        }
        /// <summary>
        /// Form di Selezione creato dal ZERO, senza l'uso di Stored Procedures o Views Materializzate
        /// <example>
        /// <code>
        ///  string idselect;
        ///  string namestring;
        /// 
        ///  List<string> ColumnsCaptions = new List<string>();
        ///  List<TextAlignment> ColumnsAlignment = new List<TextAlignment>();
        ///
        ///  ColumnsCaptions.Add("ID");
        ///  ColumnsCaptions.Add("TIPO");
        ///  ColumnsCaptions.Add("DESCRZIONE");
        ///  ColumnsAlignment.Add(TextAlignment.Center);
        ///  ColumnsAlignment.Add(TextAlignment.Left);
        ///  ColumnsAlignment.Add(TextAlignment.Left);
        ///  if (privemex.Message.Selector(DataSource, "TIPOLOGIA DOCUMENTI", ColumnsCaptions, ColumnsAlignment, "fattu", "*", "", "", 0, 1, out idselect, out namestring))
        ///    {
        ///        return new ComboBoxItem() { Content = namestring, Tag = int.Parse(idselect) };
        ///    }
        ///    else
        ///    {
        ///        return new ComboBoxItem() { Content = "", Tag = -1 };
        ///    }
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="DataSource">Connessione a Database</param>
        /// <param name="Title">Titolo</param>
        /// <param name="ColumnsCaptions">Intestazione Colonne</param>
        /// <param name="ColumnsAlignment">Allineamento Colonne</param>
        /// <param name="TableOrJoin">Joint delle Tabelle</param>
        /// <param name="SelectColumns">Colonne di Seleziona</param>
        /// <param name="WhereClause">Clausola Where</param>
        /// <param name="OtherClause">Altre Clausole</param>
        /// <param name="IdIndex">Index della Colonna ID</param>
        /// <param name="NameIndex">Index della Colonna Nome</param>
        /// <param name="SelectIDReturn">ID selezionato</param>
        /// <param name="SelectedNameReturn">Nome Selezionato</param>
        /// <param name="SearchColumnName">Colonna su cui cercare</param>
        /// <param name="IsActiveColumnName">Colonna del Stato Attivo</param>
        /// <param name="HideID">Nasconde la colonna con ID</param>
        /// <param name="SelectID">ID di Default</param>
        /// <param name="ExcludedIDs">Elenco Ids da escludere</param>
        /// <returns></returns>
        public bool Selector(IdeaDataSourceClass DataSource, string Title, System.Collections.Generic.List<string> ColumnsCaptions,
                            List<TextAlignment> ColumnsAlignment, string TableOrJoin, string SelectColumns, string WhereClause,
                            string OtherClause, int IdIndex, int NameIndex, out int SelectIDReturn, out string SelectedNameReturn, 
                            string SearchColumnName = "NAME", string IsActiveColumnName = "IsActive",
                            bool HideID = false, int SelectID = 0, List<int> ExcludedIDs = null
                       )
        {
            selector = new SelectorWindow();
            selector.Title = Title.Translate();

            SelectorRetId = 0;
            SelectorRetName = "";

            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            if (selector.LoadCategories(DataSource, ColumnsCaptions, ColumnsAlignment, TableOrJoin, SelectColumns, WhereClause, OtherClause, IdIndex, NameIndex, SearchColumnName,IsActiveColumnName,HideID, SelectID, ExcludedIDs))
            {
                if (SelectorRetId != 0)
                {
                    SelectIDReturn = SelectorRetId;
                    SelectedNameReturn = SelectorRetName;
                    return true;
                }else
                {
                    selector.ShowDialog();
                    if (SelectorRetId == 0)
                    {
                        SelectIDReturn = 0;
                        SelectedNameReturn = "";
                        return false;
                    }
                    else
                    {
                        SelectIDReturn = SelectorRetId;
                        SelectedNameReturn = SelectorRetName;
                        return true;
                    }
                }
            }
            else
            {
                SelectIDReturn = 0;
                SelectedNameReturn = "";
                return false;
            }
        }
        /// <summary>
        /// Form di Selezione creato dal ZERO, senza l'uso di Stored Procedures o Views Materializzate
        /// con l'avvalorazione presa da una tabella temporanea di dati
        /// </summary>
        /// <param name="DataTableSource">Tabella Temporanea di Dati</param>
        /// <param name="Title">Titolo</param>
        /// <param name="ColumnsCaptions">Intestazioni Colonne</param>
        /// <param name="ColumnsAlignment">Allineamento Colonne</param>
        /// <param name="IdIndex">Colonna dell'Index</param>
        /// <param name="NameIndex">Colonna del Nome</param>
        /// <param name="SelectIDReturn">Return del ID selezionato</param>
        /// <param name="SelectedNameReturn">Return del Nome Selezionato</param>
        /// <param name="SearchColumnName">Colonna principale di ricerca</param>
        /// <param name="HideID">Nascondi l'id Visivamente</param>
        /// <param name="SelectID">Id di Default</param>
        /// <param name="ExcludedIDs">Ids Esclusi</param>
        /// <returns></returns>
        public bool Selector(DataTable DataTableSource, string Title, System.Collections.Generic.List<string> ColumnsCaptions,
                            List<TextAlignment> ColumnsAlignment, int IdIndex, int NameIndex, out int SelectIDReturn, out string SelectedNameReturn, 
                            string SearchColumnName = "NAME", bool HideID = false, int SelectID = 0, List<int> ExcludedIDs = null
                       )
        {
            selector = new SelectorWindow();
            selector.Title = Title.Translate();

            SelectorRetId = -1;
            SelectorRetName = "";

            try
            {
                if (Application.Current.MainWindow.GetType() != typeof(SelectorWindow))
                {
                    selector.Owner = System.Windows.Application.Current.MainWindow;
                }
            }
            catch { }

            if (selector.LoadCategories(DataTableSource, ColumnsCaptions, ColumnsAlignment, IdIndex, NameIndex, SearchColumnName, HideID, SelectID, ExcludedIDs))
            {
                if (SelectorRetId != -1)
                {
                    SelectIDReturn = SelectorRetId;
                    SelectedNameReturn = SelectorRetName;
                    return true;
                }else
                {
                    selector.ShowDialog();
                    if (SelectorRetId == -1)
                    {
                        SelectIDReturn = 0;
                        SelectedNameReturn = "";
                        return false;
                    }
                    else
                    {
                        SelectIDReturn = SelectorRetId;
                        SelectedNameReturn = SelectorRetName;
                        return true;
                    }
                }
               
            }
            else
            {
                SelectIDReturn = 0;
                SelectedNameReturn = "";
                return false;
            }
        }
    }
}
