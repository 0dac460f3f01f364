/*
 * Button handlers for the quit dialog: quit the application or close the dialog.
 */
using UnityEngine;

public class QuitDialog : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }

    public void Cancel()
    {
        UIManager.instance.CloseQuitDialog();
    }
}
