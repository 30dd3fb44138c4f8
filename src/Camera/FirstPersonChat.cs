/*
 * In first person the local player's own chat text would sit above the camera, out of sight. It is
 * shown at the top of the screen instead, centred.
 */
using BetterCamera.FirstPerson;
using UnityEngine;

namespace BetterCamera.Camera;

internal static class FirstPersonChat
{
    /// <summary>Height of the text as a fraction of the screen's, from the bottom.</summary>
    private const float Top = 0.9f;

    public static void Place(Chat chat)
    {
        Player player = Player.m_localPlayer;
        if (!FirstPersonSettings.Active || player == null)
            return;

        foreach (Chat.WorldTextInstance text in chat.m_worldTexts)
        {
            if (text.m_talker != player || text.m_gui == null)
                continue;
            text.m_gui.SetActive(true);
            text.m_gui.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * Top, 0f);
        }
    }
}
