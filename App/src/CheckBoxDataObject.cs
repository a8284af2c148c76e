namespace solnevo
{
    /// <summary>
    /// The state behind one check box.
    /// </summary>
    public class CheckBoxDataObject
    {
        public CheckBoxDataObject(bool isChecked)
        {
            Checked = isChecked;
        }

        public bool Checked { get; set; }
    }
}
