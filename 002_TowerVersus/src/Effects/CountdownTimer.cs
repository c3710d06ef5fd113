/*
 * Draws a launch-control panel showing the parent MainTower's remaining time as a clock and its
 * health as a two-digit figure, and plays the alarm, launch and siren cues tied to them.
 * LoadContent must run once before any instance is built, because the constructor measures glyphs
 * with the shared static font. Each frame, Update reads the tower, repacks the time, fires
 * threshold effects and sets the flash state. Draw then renders from those fields and shows
 * nothing until Update has run once. Destroy stops the timers and releases the cues.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus.Effects
{
  public class CountdownTimer
  {
    /// <summary>
    /// Health ratio below which the panel flashes and the siren plays; it is also the lower bound
    /// of the yellow health colour.
    /// </summary>
    private const float RedWarningLimit = 0.4f;

    private const float textScale = 0.65f;
    public Vector2 numberDim { get; set; }
    public Vector2 colonDim { get; set; }
    private Vector2 plusDim;
    public Vector2 repairDim { get; set; }

    public static SpriteFont LEDfont;
    public static Texture2D MissionControlOverlayLit { get; set; }
    public static Texture2D alphaCircle { get; set; }
    public static Vector2 alphaCenter { get; set; }

    public static Texture2D MissionControlOverlay { get; set; }

    public bool repairing { get; set; }
    /// <summary>
    /// Strings "0" to "9" sit at their own values, so GetString can index by value mod 10; index 10
    /// is the colon, and 11 and 12 are the glyphs drawn after the health digits.
    /// </summary>
    public string[] NumberStrings = {
      "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", ":", ";", "<"
    };

    private readonly Shun game;
    private readonly MainGameComponent mgc;
    private readonly GraphicsDevice graphics;
    private readonly ContentManager content;
    private readonly Rectangle box;

    public Cue alarm;
    public Cue rocketLaunch;
    public Cue siren;

    #region Miscellaneous
    private int secondsLeft;
    private bool active;
    private readonly MainTower parent;

    public float health { get; set; }
    public Timer flashTimer { get; set; }
    public Timer countdownTextFlashTimer { get; set; }
    /// <summary>
    /// Set once the launch camera and launch effects have been triggered, so they fire only once.
    /// </summary>
    public bool launchCamera { get; set; }
    public Vector2 textStart { get; set; }
    #endregion

    public CountdownTimer(MainTower mt)
    {
      this.game = Trunk.Inst.G;
      this.mgc = Trunk.Inst.MGC;
      this.graphics = Trunk.Inst.GraphicsDevice;
      this.content = Trunk.Inst.Content;
      numberDim = LEDfont.MeasureString(NumberStrings[0]) * textScale;
      colonDim = LEDfont.MeasureString(NumberStrings[10]) * textScale;
      plusDim = LEDfont.MeasureString(NumberStrings[11]) * textScale;
      repairDim = LEDfont.MeasureString(NumberStrings[12]) * textScale;
      box = Trunk.GetExactRectangle(0.25f, 0.555f, 0.5f, 0.66f);

      // Position of the rightmost glyph, since Draw works right to left: pushed right by two digit
      // widths plus a colon, and centred vertically on the 0.449 line.
      textStart = new Vector2(
        box.Left + (0.575f * box.Width) + (2 * numberDim.X + colonDim.X),
        box.Top + (0.449f * box.Height) - (numberDim.Y / 2)
      );

      this.flashTimer = new Timer();
      this.flashTimer.Loop = true;
      this.flashTimer.MillisecondsUntilExpire = 600;

      // Drives the text pulse and the repair glyph fade, and runs from construction onward, unlike
      // flashTimer, which only runs while health is low.
      this.countdownTextFlashTimer = new Timer();
      this.countdownTextFlashTimer.Loop = true;
      this.countdownTextFlashTimer.MillisecondsUntilExpire = 1000;
      this.countdownTextFlashTimer.Start();

      this.active = false;
      this.parent = mt;
      alarm = SoundManager.Inst.GetCue("launchAlarm");
      rocketLaunch = SoundManager.Inst.GetCue("rocketLaunch");
      siren = SoundManager.Inst.GetCue("siren");
    }

    public static void LoadContent()
    {
      LEDfont = Trunk.Inst.Content.Load<SpriteFont>("LEDfontNumbers");
      MissionControlOverlay = Trunk.Inst.Content.Load<Texture2D>("launch_control");
      MissionControlOverlayLit = Trunk.Inst.Content.Load<Texture2D>("launch_control_lit");
      alphaCircle = Trunk.Inst.Content.Load<Texture2D>("alphaCircle");
      alphaCenter = new Vector2(alphaCircle.Width, alphaCircle.Height) / 2f;

    }
    public void Activate()
    {
      active = true;
    }

    /// <summary>
    /// A playing cue is stopped as authored, an idle cue that is not already stopping is disposed,
    /// and every reference is nulled. Update must not run afterwards, because it dereferences the
    /// cues.
    /// </summary>
    public void Destroy()
    {
      if (flashTimer.Running)
        flashTimer.Stop();
      if (countdownTextFlashTimer.Running)
        countdownTextFlashTimer.Stop();
      if (alarm != null)
      {
        if (alarm.IsPlaying)
          alarm.Stop(AudioStopOptions.AsAuthored);
        else if(!alarm.IsStopping)
          alarm.Dispose();
        alarm = null;
      }
      if (rocketLaunch != null)
      {
        if (rocketLaunch.IsPlaying)
          rocketLaunch.Stop(AudioStopOptions.AsAuthored);
        else if (!rocketLaunch.IsStopping)
          rocketLaunch.Dispose();
        rocketLaunch = null;
      }
      if (siren != null)
      {
        if (siren.IsPlaying)
          siren.Stop(AudioStopOptions.AsAuthored);
        else if (!siren.IsStopping)
          siren.Dispose();
        siren = null;
      }
    }

    public void Update()
    {
      secondsLeft = (int)(parent.GetRemainingTime());
      // Each whole 6000 becomes one unit in the ten-thousands place, and the remainder keeps its
      // hundreds and last two digits: 12345 gives 20000 + 300 + 45 = 20345, which Draw shows as
      // 02:03:45.
      secondsLeft = ((secondsLeft / 6000) * 10000 + (secondsLeft % 6000) / 100 * 100 + (secondsLeft % 100));
      // Negative values are clamped to 0, and because of the else-if the launch trigger below is
      // skipped on that frame.
      if (secondsLeft < 0)
      {
        secondsLeft = 0;
      }
      else if (secondsLeft < 3000)
      {
          // Below a packed 3000 (00:30:00) in Normal mode, the launch camera, smoke, fire and
          // alarm start once; launchCamera prevents repeats.
          if (!launchCamera && Trunk.Inst.MGC.GameMode == GameMode.Normal)
          {
            Trunk.Inst.MGC.Camera.ActiveLaunchCamera(30000);
            parent.LaunchSmoke.Enabled = true;
            parent.LaunchFire.Enabled = true;
            launchCamera = true;
            if(!alarm.IsPlaying)
              alarm.Play();
          }
      }
      // Below 1500 (00:15:00), including a clamped 0, the launch cue starts whenever it is not
      // already playing.
      if (secondsLeft < 1500 && Trunk.Inst.MGC.GameMode == GameMode.Normal)
      {
        if (!rocketLaunch.IsPlaying)
          rocketLaunch.Play();
      }
      // Clamped at 0 so the health digits never index NumberStrings with a negative value.
      health = parent.Health / parent.MaxHealth;
      if (health < 0) health = 0;
      repairing = parent.Repairing;

      //colors change as health decreases
      if (health < RedWarningLimit)
      {
        if (!flashTimer.Running)
          flashTimer.Start();
        if (!siren.IsPlaying)
          siren.Play();
      }
      else
      {
        if (flashTimer.Running)
          flashTimer.Stop();
        if (siren.IsPlaying)
        {
          // In Normal mode the siren keeps sounding during the final 3000 even if health recovers.
          // A fresh cue is fetched because an XNA cue cannot be played again once stopped.
          if (secondsLeft >= 3000 || Trunk.Inst.MGC.GameMode == GameMode.Endless)
          {
            siren.Stop(AudioStopOptions.Immediate);
            siren = SoundManager.Inst.GetCue("siren");
          }
        }
      }

      if (!active)
        Activate();
    }

    public void Draw()
    {
      if (active)
      {
        float offset = Trunk.Inst.MGC.CountdownOffset * Trunk.Inst.Height;

        //draw background image
        Rectangle offsetBox = box;
        offsetBox.Offset(new Point(0, (int)offset));
        float flashPerc;
        // Delta runs from 0 to 1 every 600 ms, and the two SmoothStep halves rise and fall: Delta
        // 0.25 and 0.75 both give 0.5, and 0.5 gives the peak of 1.
        if (flashTimer.Running)
        {
          if (flashTimer.Delta > 0.5)
            flashPerc = MathHelper.SmoothStep(1, 0, flashTimer.Delta * 2 - 1);
          else
            flashPerc = MathHelper.SmoothStep(0, 1, flashTimer.Delta * 2);

          Trunk.Inst.SpriteBatch.Draw(MissionControlOverlay, offsetBox, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
          Trunk.Inst.SpriteBatch.Draw(MissionControlOverlayLit, offsetBox, null,
            new Color(new Vector4(1f,1f,1f,flashPerc)), 0, Vector2.Zero, SpriteEffects.None, 0.095f);
        }
        else
        {
          Trunk.Inst.SpriteBatch.Draw(MissionControlOverlay, offsetBox, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
        }

        Vector2 textPos = new Vector2(textStart.X, textStart.Y + offset); //start at bottom right;
        int currentNum = secondsLeft;

        float textFlashPerc;
        // The same rise-and-fall curve over the 1000 ms text timer.
        if (countdownTextFlashTimer.Delta > 0.5)
          textFlashPerc = MathHelper.SmoothStep(1, 0, countdownTextFlashTimer.Delta * 2 - 1);
        else
          textFlashPerc = MathHelper.SmoothStep(0, 1, countdownTextFlashTimer.Delta * 2);

        Color textColor = Color.Lerp(Color.White, Color.Gray, textFlashPerc);


        // Each call draws the lowest digit and then divides currentNum by 10, giving from right to
        // left: two digits, a colon, two digits, a colon, one digit, then a fixed 0.
        DrawCountdownNumber(textPos, ref currentNum, textColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumber(textPos, ref currentNum, textColor);
        textPos -= new Vector2(colonDim.X, 0);
        DrawCountdownNumberString(textPos, NumberStrings[10], textColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumber(textPos, ref currentNum, textColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumber(textPos, ref currentNum, textColor);
        textPos -= new Vector2(colonDim.X, 0);
        DrawCountdownNumberString(textPos, NumberStrings[10], textColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumber(textPos, ref currentNum, textColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumberString(textPos, NumberStrings[0], textColor);

        //HEALTH!!!
        textPos -= new Vector2(plusDim.X, 0);
        textPos -= new Vector2(plusDim.X, 0);
        textPos -= new Vector2(plusDim.X, 0);
        // Maps the 0 to 1 ratio to two digits: 1.0 gives 99 rather than 100, and 0.5 gives 49.
        currentNum = (int)(health * 99.99f);
        Color healthColor = health >= 0.75f ? Color.LawnGreen : health >= RedWarningLimit ? Color.Yellow : Color.OrangeRed;
        Color greenColor = Color.LawnGreen;
        // Color is a struct, so these are copies whose alpha can change without affecting
        // greenColor.
        Color clearGreen = greenColor;
        Color faintGreen = greenColor;
        clearGreen.A = 0;
        faintGreen.A = 64;
        DrawCountdownNumber(textPos, ref currentNum, healthColor);
        textPos -= new Vector2(numberDim.X, 0);
        DrawCountdownNumber(textPos, ref currentNum, healthColor);
        // While repairing, glyph 12 fades from green to transparent with the text pulse, and a
        // faint circle is centred on it; otherwise glyph 11 is drawn in the health colour.
        if (repairing)
        {
          textPos -= new Vector2(repairDim.X, 0);
          DrawCountdownNumberString(textPos, NumberStrings[12], Color.Lerp(greenColor, clearGreen, textFlashPerc));
          textPos += repairDim / 2;
          Trunk.Inst.SpriteBatch.Draw(alphaCircle, textPos, null, Color.Lerp(faintGreen, clearGreen, textFlashPerc), 0, alphaCenter, Trunk.GetTrueSize(0.2f, alphaCircle.Width), SpriteEffects.None, 0.01f);
        }
        else
        {
          textPos -= new Vector2(plusDim.X, 0);
          DrawCountdownNumberString(textPos, NumberStrings[11], healthColor);
        }
      }
    }

    private static void DrawCountdownNumberString(Vector2 textPos, string s, Color color)
    {
      Trunk.Inst.SpriteBatch.DrawString(
      LEDfont,
      s,
        textPos,
        color, 0, Vector2.Zero, textScale, SpriteEffects.None, 0.08f);
    }

    private void DrawCountdownNumber(Vector2 textPos, ref int currentNum, Color color)
    {
      DrawCountdownNumberString(textPos, GetString(currentNum), color);
      currentNum = GetNextNum(currentNum);
    }

    /// <summary>
    /// Assumes a non-negative value, because a negative remainder would give a negative index.
    /// </summary>
    private string GetString(int currentNum)
    {
      return NumberStrings[currentNum % 10];
    }

    private static int GetNextNum(int currentNum)
    {
      return currentNum / 10;
    }
  }
}
