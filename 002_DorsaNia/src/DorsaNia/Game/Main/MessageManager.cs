/*
 * Owns one CivMessage log per player slot and routes text into them. The first AddMessage uses the
 * player's light color when unum is a valid civilization index and white otherwise. The second
 * AddMessage delivers by show mode: 0 reaches only unum's own log, 1 reaches every log, 2 reaches
 * same-team logs and 3 reaches logs of other teams; any other value delivers nothing. Notice
 * replaces one player's notice for 210 ticks. Update ages every log, and Draw renders the log of
 * the given player.
 */
using umw;

namespace DorsaNia.Game.Main
{
  public class MessageManager
  {
    internal MessageManager(int pnum, GameMain main, Civilization[] c)
    {
      this.main = main;
      // Logs are indexed 0 through pnum - 1, independently of the length of the civ array.
      this.civmessage = new CivMessage[pnum];
      for (int i = 0; i < pnum; ++i)
      {
        civmessage[i] = new CivMessage(this);
      }
      civ = c;
    }
    private CivMessage[] civmessage;
    private Civilization[] civ;
    private GameMain main;

    public Point2D MessagePosition = new Point2D(8, 8);

    internal void AddMessage(int unum, string str, int show, bool isChat = false, string originalMessage = null)
    {
      if (0 <= unum && unum < this.civ.Length)
      {
        this.AddMessage(unum, str, show, GameSetting.PlayerLightColors[unum], isChat, originalMessage);
      }
      else
      {
        this.AddMessage(unum, str, show, Color.White, isChat, originalMessage);
      }
    }

    internal void AddMessage(int unum, string str, int show, Color color, bool isChat, string originalMessage)
    {
      // This branch indexes civmessage[unum] directly, so unum must be a valid log index even
      // though the color overload above accepts other values.
      if (show == 0)
      {
        // Short-circuit order matters here. Taunt.Play runs only for chat addressed to the
        // currently drawn player, and the chat sound plays only when Taunt.Play returns false.
        if (isChat && this.main.DrawnUserNumber == unum && !DorsaNia.Resource.Taunt.Play(originalMessage))
        {
          CommonResource.StaticSounds.GetSound("Chat").Play(false);
        }
        civmessage[unum].AddMessage(str, color, isChat);
      }
      else if (show == 1)
      {
        for (int i = 0; i < civmessage.Length; ++i)
        {
          if (isChat && this.main.DrawnUserNumber == i && !DorsaNia.Resource.Taunt.Play(originalMessage))
          {
            CommonResource.StaticSounds.GetSound("Chat").Play(false);
          }
          civmessage[i].AddMessage(str, color, isChat);
        }
      }
      else if (show == 2)
      {
        for (int i = 0; i < civmessage.Length; ++i)
        {
          if (Utls.SameTeam(unum, i, civ))
          {
            if (isChat && this.main.DrawnUserNumber == i && !DorsaNia.Resource.Taunt.Play(originalMessage))
            {
              CommonResource.StaticSounds.GetSound("Chat").Play(false);
            }
            civmessage[i].AddMessage(str, color, isChat);
          }
        }
      }
      else if (show == 3)
      {
        for (int i = 0; i < civmessage.Length; ++i)
        {
          if (!Utls.SameTeam(unum, i, civ))
          {
            if (isChat && this.main.DrawnUserNumber == i && !DorsaNia.Resource.Taunt.Play(originalMessage))
            {
              CommonResource.StaticSounds.GetSound("Chat").Play(false);
            }
            civmessage[i].AddMessage(str, color, isChat);
          }
        }
      }
    }

    internal void Notice(int unum, string str)
    {
      civmessage[unum].NoticeMessage.str = str;
      // Overwrites any notice that is still showing and restarts its countdown.
      civmessage[unum].NoticeMessage.time = 210;
    }

    internal void Update()
    {
      foreach (CivMessage m in civmessage)
      {
        m.Update();
      }
    }

    internal void Draw(int unum, ScnUI scnUI)
    {
      civmessage[unum].Draw(scnUI);
    }
  }
}
