/*
 * Keeps one shared Status_icon in a static field. Constructing an ST_Form creates that form only
 * when it is missing. Disposing hides the form and its tray icon without destroying it, so a later
 * ST_Form reuses the same form and its listener.
 */
using System;
using System.Windows.Forms;
using System.Runtime;



class ST_Form : System.IDisposable
{
    public static MailMakerPop.Status_icon StatusIconInstance;

    public ST_Form()
    {
        if ((StatusIconInstance == null || StatusIconInstance.FindForm() == null))
        {
            StatusIconInstance = new MailMakerPop.Status_icon();
        }

    }

    void DisposeSi_Form()
    {
        if ((StatusIconInstance != null && StatusIconInstance.FindForm() != null))
        {
            StatusIconInstance.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            StatusIconInstance.Visible = false;
            StatusIconInstance.Set_notifyIcon_Bool(false);
        }
    }

    protected virtual void Dispose(bool Disposing)
    {
        if (Disposing)
        {
            DisposeSi_Form();
        }

    }

    public void Dispose()
    {
        Dispose(true);
        // No finalizer is declared, so suppression only follows the standard dispose pattern.
        GC.SuppressFinalize(this);
    }

}
