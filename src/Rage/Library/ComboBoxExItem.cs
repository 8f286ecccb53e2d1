namespace Rage.Library
{
	/// <summary>
	/// Básica Classe de item para ComboBoxEx.
	/// </summary>
	internal class ComboBoxExItem
    {
        #region Fields

        /// <summary>
        /// Tag is never set by the constructors; it stays null until assigned.
        /// </summary>
        private object m_Tag = null;
        private string _text = "";
        private int _imageIndex = 0;
        #endregion
        #region Properties

        /// <summary>
        /// O objeto guardaría da etiqueta.
        /// </summary>
        public object Tag
        {
            set { m_Tag = value; }
            get { return m_Tag; }
        }

        /// <summary>
        /// O texto do item.
        /// </summary>
        public string Text
        {
            set { _text = value; }
            get { return _text; }
        }
        
        /// <summary>
        /// O índice de imagem.
        /// </summary>
        public int ImageIndex
        {
            set { _imageIndex = value; }
            get { return _imageIndex; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Inicializa uma nova instância de ComboBoxExItem.
        /// </summary>
        public ComboBoxExItem()
            : this("") { }

        /// <summary>
        /// Inicializa uma nova instância de ComboBoxExItem.
        /// </summary>
        /// <param name="text">O texto.</param>
        public ComboBoxExItem(string text)
            : this(text, -1) { }

        /// <summary>
        /// Inicializa uma nova instância de ComboBoxExItem.
        /// </summary>
        /// <param name="text">O texto.</param>
        /// <param name="imageIndex">Índice de imagem.</param>
        public ComboBoxExItem(string text, int imageIndex)
        {
            // Text is stored as given, so a null text makes ToString return null.
            _text = text;
            // The text-only constructor passes -1 here, so an item built without an index has -1,
            // not the field's 0.
            _imageIndex = imageIndex;
        }

        #endregion
        #region Methods

        /// <summary>
        /// O Callback que diz para exibir como uma string.
        /// </summary>
        public override string ToString()
        {
            // Returning the text lets the combo box show the item without a display member.
            return _text;
        }
        #endregion
    }
}
