/*
 * One row of a media list: Initialize stores a file path, shows the file name and wires the play,
 * stop and delete buttons to the MediaPlayer on the "Manager" object. Delete asks the player to
 * remove the file and then destroys this row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class MediaItemUI : MonoBehaviour
{
    public Text fileNameText;
    public Button playButton, stopButton, deleteButton;

    private MediaPlayer mediaPlayer;
    private string mediaPath;

    public void Start()
    {
        mediaPlayer = GameObject.Find("Manager").GetComponent<MediaPlayer>();
    }

    public void Initialize(string filePath)
    {
        mediaPath = filePath;
        fileNameText.text = Path.GetFileName(filePath);
        // Calling Initialize twice adds every listener twice.
        playButton.onClick.AddListener(OnPlayClicked);
        stopButton.onClick.AddListener(OnStopClicked);
        deleteButton.onClick.AddListener(OnDeleteClicked);
    }

    void OnPlayClicked()
    {
        mediaPlayer.PlayFile(mediaPath);
    }

    void OnStopClicked()
    {
        mediaPlayer.Stop();
    }

    void OnDeleteClicked()
    {
        mediaPlayer.DeleteFile(mediaPath);
        Destroy(gameObject);
    }
}
