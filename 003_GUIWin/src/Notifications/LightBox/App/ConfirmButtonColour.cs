namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Colour choice for a lightbox confirm button; Blue is the default.
    /// </summary>
    public enum ConfirmButtonColour
    {
        Blue,
        Green
    }
}
