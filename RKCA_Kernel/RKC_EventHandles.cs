namespace Fendevan.RKCA.Kernel
{
    /// <summary>
    /// Décrit la méthode permettant de gérer l'Event MessageEvent
    /// </summary>
    /// <param name="sender">object émetteur de l'event</param>
    /// <param name="e">EventArgsMessage objet possédant le message </param>
    public delegate void MessageEvent(object sender, EventArgsMessage e);
    /// <summary>
    /// Décrit la méthode permettant de gérer l'Event ImageChangeEventDevice
    /// </summary>
    /// <param name="sender">object émetteur de l'event</param>
    /// <param name="e">ImageEventArgsDevice objet possédant le mode de l'image</param>
    public delegate void ImageChangeEventDevice(object sender, ImageEventArgsDevice e);
    /// <summary>
    /// Décrit la méthode permettant de gérer l'Event ResultDataEvent
    /// </summary>
    /// <param name="sender">object émetteur de l'event</param>
    /// <param name="e">EventArgsResultData objet possédant le résultat de l'opération</param>
    public delegate void ResultDataEvent(object sender, EventArgsResultData e);




}
