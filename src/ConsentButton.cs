/*
 * Visible only to users the policy checker reports as EU; pressing it forces the policy dialog and
 * logs the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsentButton : MonoBehaviour 
{
    private void Awake()
    {
        gameObject.SetActive(PolicyChecker.IsEuUser());
    }

    public void ShowConsentDialog()
    {
        PolicyChecker.ShowDialog(true, (res) =>
        {
            Debug.Log("On policy close: " + res);
        });
    }
}
