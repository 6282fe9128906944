/*
 * Opens fixed external web pages through Application.OpenURL, one public method per page.
 */
using UnityEngine;

public class LinkOpener : MonoBehaviour
{
    public void OpenFacebook()
    {
        Application.OpenURL("https://facebook.com/SampleStudioOfficial");
    }

    public void OpenYoutube()
    {
        Application.OpenURL("https://youtube.com/c/SampleStudio");
    }
}
