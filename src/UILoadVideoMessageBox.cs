/*
 * Turns the activity indicator back on after Show(header, text) has switched it off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadVideoMessageBox : UIMessageBox {
    protected override void Show() {
        base.Show();
        ShowActivityIndicator(true);
    }
}
