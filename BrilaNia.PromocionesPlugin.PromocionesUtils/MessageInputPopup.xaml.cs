/*
 * Collects values from the user in a dialog whose fields are declared in code before it is shown.
 * Callers register fields through the Add*Field methods, which only record a MessageInputField in
 * Fields. When the window loads, each recorded field gets an editor or its custom control inside a
 * layout item, in the order the fields were added. Accept validates the editors and copies their
 * values back into Fields, where GetFieldValue reads them by name. Cancel empties Fields, so every
 * lookup afterwards yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
    public partial class MessageInputPopup : Window
    {
        /// <summary>
        /// Holds the field definitions in display order; the private setter lets Cancel swap in an
        /// empty list.
        /// </summary>
        public List<MessageInputField> Fields { get; private set; }

        /// <summary>
        /// The hint label stays collapsed unless titleTip has visible text, and a blank title keeps
        /// the window's existing title.
        /// </summary>
        public MessageInputPopup(string title, string titleTip = null)
        {
            Fields = new List<MessageInputField>();
            InitializeComponent();
            LblTitle.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrWhiteSpace(titleTip))
            {
                LblTitle.Text = titleTip;
                LblTitle.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrWhiteSpace(title))
            {
                this.Title = title;
            }
        }

        private void AddField(string name, string tooltip, bool isDescripcion, bool isBool, bool isRequerido, DevExpress.Xpf.Editors.MaskType? maskType, string mask, System.Collections.IList comboSource, string comboDisplayMember, object initialValue, bool readOnly
                            , UserControl control = null, bool isPassword=false)
        {   
            // The name is both the lookup key for GetFieldValue and the label shown, so a second
            // field with an existing name is silently dropped and the first definition wins.
            if (Fields.Any(x => x.Name == name))
                return;
            MessageInputField mif = new MessageInputField()
            {
                  Name = name
                , ToolTip = tooltip
                , IsDescripcion = isDescripcion
                , IsBool = isBool
                , IsPassword=isPassword
                , IsRequerido = isRequerido
                , MaskType = maskType
                , Mask = mask
                , ComboSource = comboSource
                , ComboDisplayMember = comboDisplayMember
                , Value = initialValue
                , IsReadOnly = readOnly
                , CustomControl = control
            };

            Fields.Add(mif);
        }


        public void AddTextField(string name, string tooltip, bool requeido, DevExpress.Xpf.Editors.MaskType? maskType = null, string mask = null, object initialValue = null, bool readOnly = false , bool isPassword=false)
        {
            AddField(name, tooltip, false, false, requeido, maskType, mask, null, null, initialValue, readOnly, null,isPassword);
        }

        public void AddDescripcionField(string name, string tooltip, bool requeido, DevExpress.Xpf.Editors.MaskType? maskType = null, string mask = null, object initialValue = null, bool readOnly = false)
        {
            AddField(name, tooltip, true, false, requeido, maskType, mask, null, null, initialValue, readOnly);
        }

        /// <summary>
        /// Date fields always use the DateTime mask type, which makes Window_Loaded build a date
        /// editor for them; a blank mask falls back to day/month/year.
        /// </summary>
        public void AddDateField(string name, string tooltip, bool requeido, string mask = null, object initialValue = null, bool readOnly = false)
        {
            if (string.IsNullOrWhiteSpace(mask))
                mask = "dd/MM/yyyy";
            AddField(name, tooltip, false, false, requeido, DevExpress.Xpf.Editors.MaskType.DateTime, mask, null, null, initialValue, readOnly);
        }

        public void AddComboField(string name, string tooltip, bool requeido, System.Collections.IList itemsSource, string displayMember, object initialValue = null, bool readOnly = false)
        {
            AddField(name, tooltip, false, false, requeido, null, null, itemsSource, displayMember, initialValue, readOnly);
        }
        /// <summary>
        /// Boolean fields are registered as required, but a false checkbox still passes
        /// txt_Validate, because its value prints as "False", which is not blank.
        /// </summary>
        public void AddBoolField(string name, string tooltip, bool initialValue = false, bool readOnly = false)
        {
            AddField(name, tooltip, false, true, true, null, null, null, null, initialValue, readOnly);
        }

        /// <summary>
        /// maskType, mask and initialValue are stored but never applied, since Window_Loaded builds
        /// no editor for a field that has a custom control.
        /// </summary>
        public void AddCustomField(string name, string tooltip, bool requeido, UserControl control, DevExpress.Xpf.Editors.MaskType? maskType = null, string mask = null, object initialValue = null, bool readOnly = false)
        {
            AddField(name, tooltip, false, false, requeido, maskType, mask, null, null, initialValue, readOnly, control);
        } 



        /// <summary>
        /// Returns the value of the first field with that name, or null when none matches. Before
        /// Accept this is still the initial value, and after Cancel it is always null.
        /// </summary>
        public object GetFieldValue(string name)
        {
            var field = Fields.Where(x => x.Name == name).FirstOrDefault();
            if (field != null)
                return field.Value;
            return null;
        }

        /// <summary>
        /// One field definition. Editor is filled in by Window_Loaded and stays null for custom
        /// controls.
        /// </summary>
        public class MessageInputField
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public string ToolTip { get; set; }
            public bool IsDescripcion { get; set; }
            public bool IsBool { get; set; }
            public bool IsRequerido { get; set; }
            public DevExpress.Xpf.Editors.MaskType? MaskType { get; set; }
            public string Mask { get; set; }
            public System.Collections.IList ComboSource { get; set; }
            public string ComboDisplayMember { get; set; }
            public DevExpress.Xpf.Editors.BaseEdit Editor { get; set; }
            public bool IsReadOnly { get; set; }
            public UserControl CustomControl { get; set; }
            public bool IsPassword { get; set; }
        }

        /// <summary>
        /// Builds the layout from Fields as they stand when the window loads, so fields added after
        /// this point are not laid out by this handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Control fstField = null;

                foreach (var f in Fields)
                {
                    var li = new DevExpress.Xpf.LayoutControl.LayoutItem
                    {
                        Label = f.Name
                        ,ToolTip = f.ToolTip
                    };
                    // The control is chosen in this order: a custom control; a combo when
                    // ComboSource is set; a date editor for the DateTime mask type; then a
                    // checkbox, a password box or a plain text box. For example, a field with
                    // IsBool set and a DateTime mask type becomes a date editor.
                    if (f.CustomControl == null)
                    {
                        DevExpress.Xpf.Editors.BaseEdit bEdit = null;


                        if (f.ComboSource == null)
                        {
                            //Text Based
                            if (f.MaskType.HasValue && f.MaskType.Value == DevExpress.Xpf.Editors.MaskType.DateTime)
                            {
                                var dateEdit = new DevExpress.Xpf.Editors.DateEdit();
                                dateEdit.SelectAllOnGotFocus = true;                                
                                bEdit = dateEdit;
                            }
                            else
                            {
                                if (f.IsBool)
                                {
                                    bEdit = new DevExpress.Xpf.Editors.CheckEdit()
                                    {
                                        IsThreeState = false                                        
                                    };
                                }
                                else if (f.IsPassword)
                                {
                                    var edit=new DevExpress.Xpf.Editors.PasswordBoxEdit();
                                    edit.SelectAllOnGotFocus = true;
                                    bEdit = edit;
                                }
                                else
                                {
                                    var txtEdit = new DevExpress.Xpf.Editors.TextEdit();
                                    txtEdit.SelectAllOnGotFocus = true;
                                    bEdit = txtEdit;
                                    // Description fields are plain text boxes made taller, 100
                                    // units high.
                                    if (f.IsDescripcion)
                                        bEdit.Height = 100;
                                }
                            }
                        }
                        else
                        {
                            //Combo
                            var cmb = new DevExpress.Xpf.Editors.ComboBoxEdit();
                            // The combo only lets the user pick from ItemsSource; without a
                            // display member, each item shows its default display.
                            cmb.IsTextEditable = false;
                            cmb.AutoComplete = true;
                            cmb.ImmediatePopup = true;
                            cmb.IsCaseSensitiveSearch = false;
                            cmb.SelectAllOnGotFocus = true;
                            cmb.PopupMaxWidth = 400;
                            cmb.ItemsSource = f.ComboSource;
                            if (f.ComboDisplayMember != null)
                                cmb.DisplayMember = f.ComboDisplayMember;
                            bEdit = cmb;
                        }

                        // The mask applies only to editors that are TextEdit or derive from it,
                        // with None as the mask type when none was given. The masked text is also
                        // used for display.
                        if (!string.IsNullOrWhiteSpace(f.Mask) && bEdit is DevExpress.Xpf.Editors.TextEdit)
                        {
                            (bEdit as DevExpress.Xpf.Editors.TextEdit).Mask = f.Mask;
                            (bEdit as DevExpress.Xpf.Editors.TextEdit).MaskType = f.MaskType ?? DevExpress.Xpf.Editors.MaskType.None;
                            (bEdit as DevExpress.Xpf.Editors.TextEdit).MaskUseAsDisplayFormat = true;
                        }

                        // txt_Validate reads the field name from Tag, which is set below, before
                        // the editor can validate.
                        if (f.IsRequerido)
                            bEdit.Validate += txt_Validate;


                        // Read-only fields are disabled outright, so the user can neither change
                        // them nor interact with them.
                        if (f.IsReadOnly)
                            bEdit.IsEnabled = false;

                        // A null initial value leaves the editor at its own default.
                        if (f.Value != null)
                            bEdit.EditValue = f.Value;

                        f.Editor = bEdit;

                        bEdit.MinWidth = 45;
                        bEdit.MaxWidth = 9999;
                        bEdit.Tag = f.Name;

                        if (fstField == null)
                            fstField = bEdit;

                        // Leaving an invalid editor is allowed, so errors block the dialog only
                        // when Accept calls DoValidate.
                        bEdit.InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveFocus;

                        li.Content = bEdit;
                    }
                    else
                    {
                        if (fstField == null)
                            fstField = f.CustomControl;

                        f.CustomControl.Tag = f.Name;
                        li.Content = f.CustomControl;
                    }

                    ContentLayoutControl.Children.Add(li);
                }
                // Focus is queued at background priority so it runs after the layout items are in
                // place. The first field in order gets it, whether it is an editor or a custom
                // control.
                if(fstField != null)
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(()=> fstField.Focus()));

            }
            catch(Exception ex)
            {
                 // Any failure while building is handed to the shared exception handler with this
                 // window. Layout items already added stay on screen.
                 MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Rejects a null value or one whose text is empty or whitespace. The error message names
        /// the field by the sending control's Tag.
        /// </summary>
        void txt_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (e.Value == null
                || string.IsNullOrWhiteSpace(e.Value.ToString()))
            {
                var cntrl = e.Source as FrameworkElement;
                e.SetError(string.Format("El campo {0} no puede ser vacío.", cntrl != null ? cntrl.Tag : null));
            }
        }


        /// <summary>
        /// Validates each editor, so a required field left empty or never edited keeps the dialog
        /// open with its error shown, then copies editor values back into Fields before closing.
        /// Custom controls have no Editor, so their Value stays as it was set by the caller or the
        /// control.
        /// </summary>
        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any stops at the first editor that fails, so later editors are not validated in
                // this pass.
                if (Fields.Any(f => f.Editor != null && !f.Editor.DoValidate()))
                    return;
                foreach (var f in Fields)
                {
                    if (f.Editor != null)
                        f.Value = f.Editor.EditValue;
                }
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // the caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                 MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replacing the list, rather than keeping the old definitions, makes GetFieldValue
                // return null for every name after a cancel.
                this.Fields = new List<MessageInputField>();
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                 MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
