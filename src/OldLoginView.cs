/*
 * Login view whose hint names account name or account number; everything else comes from
 * BaseLoginView.
 */
using UnityEngine.UI;
using UnityEngine.Events;

public class OldLoginView : BaseLoginView
{
    protected override string inputInfo
    {
        get
        {
            return "帳戶名稱 / 帳戶編號";
        }
    }
}
