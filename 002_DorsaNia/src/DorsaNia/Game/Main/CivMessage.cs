/*
 * Keeps one player's message log plus a single notice line, ages them once per Update call, and
 * draws the live ones. AddMessage makes room by removing the entry with the least remaining time
 * when the log holds GameSetting.MAXLINE entries, then appends. Chat lines get 600 ticks and other
 * lines get 240. Update decrements every entry and unlinks those already at zero. Draw sizes a
 * translucent backdrop from the widest live line and stacks lines downward from the manager's
 * MessagePosition. The notice line is independent of the log and is shown at a fixed screen spot
 * while its time is positive.
 */
using System.Collections.Generic;
using umw;

namespace DorsaNia.Game.Main
{
  public class CivMessage
  {
    private MessageManager manager;
    internal LinkedList<Message> m_message = new LinkedList<Message>();
    private bool clear = true;
    internal Message NoticeMessage = new Message(string.Empty, 0, Color.White);
    /// <summary>
    /// Filled in the constructor with the same dark grey at 0.7 alpha, then passed as the color
    /// array when Draw paints the backdrop.
    /// </summary>
    private Color[] backColors = new Color[4];

    public CivMessage(MessageManager manager)
    {
      this.manager = manager;
      for (int i = 0; i < backColors.Length; i++)
      {
        backColors[i] = new Color(0.2f, 0.2f, 0.2f, 0.7f);
      }
    }

    internal void AddMessage(string str, Color color, bool isChat)
    {
      // Only the first entry with the strictly smallest time is found, so ties keep the earliest:
      // for times 100, 50, 50 the second entry is removed.
      if (m_message.Count >= GameSetting.MAXLINE)
      {
        LinkedListNode<Message> idx = m_message.First;
        int lastTime = idx.Value.time;
        for (LinkedListNode<Message> i = m_message.First; i != null; i = i.Next)
        {
          if (lastTime > i.Value.time)
          {
            idx = i;
            lastTime = i.Value.time;
          }
        }
        // One removal per call is enough, because the count can only have reached MAXLINE through
        // earlier calls to this method.
        m_message.Remove(idx);
      }

      if (isChat)
        m_message.AddLast(new Message(str, 600, color));
      else
        m_message.AddLast(new Message(str, 240, color));
    }

    internal void Update()
    {
      LinkedListNode<Message> i = m_message.First;
      while (i != null)
      {
        // An entry added with 240 is decremented 240 times to zero, then unlinked on the following
        // call.
        if (i.Value.time > 0)
        {
          i.Value.time--;
          i = i.Next;
        }
        else
        {
          // Next is read before Remove because the node is detached from the list once it is
          // removed.
          LinkedListNode<Message> next = i.Next;
          m_message.Remove(i);
          i = next;
        }
      }
      // The notice keeps counting below zero after it expires; Draw shows it only while the value
      // is positive.
      NoticeMessage.time--;
    }

    internal void Draw(ScnUI scnUI)
    {
      if (scnUI.Game.IsRecording) return;
      int x = manager.MessagePosition.X;
      int y2 = manager.MessagePosition.Y;
      int margin = 2;

      int width = 0;
      int num = 0;
      foreach (Message m in m_message)
      {
        if (m.time > 0)
        {
          width = System.Math.Max(width, CommonResource.Font.GetTextLength(m.str));
          num++;
        }
      }
      // Worked example with margin 2, a font size of 16 and three live lines: ysize = 2 + 18 * 3 +
      // 2 = 58. The rectangle starts one margin above and left of the first text line.
      int xsize = margin + width + margin;
      int ysize = margin + (CommonResource.Font.FontSize + margin) * num + margin;
      if (num > 0)
      {
        scnUI.DrawRectangle(new Vector2D(x - margin, y2 - margin),
          Vector2D.Zero, CenterPosition.UpperLeft, 0,
          new Vector2D(1, 1), new RectF(0, 0, xsize, ysize),
          null,
          backColors, AlphaBlend.Normal, 10);

        foreach (Message m in m_message)
        {
          if (m.time > 0)
          {
            scnUI._DrawText(x, y2, m.str, m.Color.R, m.Color.G, m.Color.B);
            // The step matches the per-line term in ysize, so the text stays inside the backdrop.
            y2 += CommonResource.Font.FontSize + margin;
          }
        }
      }
      if (NoticeMessage.time > 0)
      {
        scnUI._DrawText(290, 380, NoticeMessage.str, 1f, 1f, 0f);
      }
    }

    public class Message
    {
      public string str = string.Empty;
      public int time;
      public Color Color;

      public Message(string s, int t, umw.Color color)
      {
        str = s;
        time = t;
        Color = color;
      }
    }
  }
}
