/*
 * Sets the shared View and Projection matrices each frame. These come from a fixed top-down
 * orthographic view in 2D mode, a tilted orthographic view in 3D, or a timed camera move.
 * ActiveLaunchCamera builds start and end eye/target pairs and a one-shot timer, then turns on
 * CameraTrack; while CameraTrack is on, Update blends positions and projection by the timer.
 * ActivateEndGameCamera continues from where the launch move ends, so ActiveLaunchCamera must run
 * first. cameraSettings holds eye, target and up in that order, and eye and target are written
 * under eyeLock so Eye reads a whole vector.
 */
using System;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TowerVersus
{
    public class Camera
    {
        /// <summary>
        /// Width of the 3D orthographic view in world units; the height follows from the aspect
        /// ratio.
        /// </summary>
        float field_width = 2.2f;
        public Vector3[] cameraSettings;
        public float FieldOfView { get; set; }
        /// <summary>
        /// Eye, target and up at the start and end of a tracked move.
        /// </summary>
        Vector3[] Track_FinalPos, Track_OrigPos;
        public Timer trackTimer { get; set; }

        public Camera(float fieldOfView)
        {
            FieldOfView = MathHelper.ToRadians(fieldOfView);
            cameraSettings = new Vector3[3];
            eyeLock = new object();
            Update();
        }

        public void Update(GameTime gametime)
        {
            Update();
        }

        public Matrix OriginalProj { get; set; }
        public Matrix FinalProj{ get; set; }

        public void Update()
        {

            if (Trunk.Inst.G.Draw2D)
            {
                // Looks straight down on the origin with Forward as up, so world −Z points up the
                // screen.
                Trunk.Inst.View = Matrix.CreateLookAt(new Vector3(0, 1, 0), Vector3.Zero, Vector3.Forward);
                Trunk.Inst.Projection = Matrix.CreateOrthographic(2f, 2.0f * Trunk.Inst.GetVertSize(), 0.1f, 10f);
                lock (eyeLock)
                {
                    cameraSettings[0] = new Vector3(0, 0, 100000);
                }
            }
            else
            {
                if (!Trunk.Inst.MGC.CameraTrack)
                {
                    GetCameraSettingsOrtho(ref cameraSettings);
                    // Create the projection matrix.  This is based off
                    // of the window/viewport's aspect ratio.
                    Trunk.Inst.Projection =
                        Matrix.CreateOrthographic(
                        field_width,
                        field_width / Trunk.Inst.GraphicsDevice.Viewport.AspectRatio, 0.01f,
                        10f);
                }
                else
                {
                    GetCameraSettingsTrack(ref cameraSettings);
                    // Projection blends from OriginalProj to FinalProj by trackTimer.Delta.
                    Trunk.Inst.Projection = Matrix.Lerp(this.OriginalProj, FinalProj, this.trackTimer.Delta);
                }

                Trunk.Inst.View = Matrix.CreateLookAt(cameraSettings[0], cameraSettings[1], cameraSettings[2]);
            }
        }


        /// <summary>
        /// Up is the view direction d turned a quarter turn about X, (0, −d.z, d.y), whose dot
        /// product with d is zero. From an eye at (0, h, v) looking at the origin, up leans toward
        /// −Z.
        /// </summary>
        static void GetUpVector(ref Vector3[] toSet)
        {
            toSet[2] = Vector3.Normalize(toSet[1] - toSet[0]);
            toSet[2] = new Vector3(0, -toSet[2].Z, toSet[2].Y);
        }

        public void GetCameraSettingsOrtho(ref Vector3[] toSet)
        {
            float aspect_ratio;
            float vertMeterFOV, horizRadFOV, layout_min;

            aspect_ratio = Trunk.Inst.GraphicsDevice.Viewport.AspectRatio;

            vertMeterFOV = 2f * Trunk.Inst.GetVertSize();
            // Horizontal angle from the vertical field of view and the aspect ratio: 45° at 16:9
            // gives 2·atan(1.778·0.414), about 72.8°.
            horizRadFOV = (float)Math.Atan(aspect_ratio * Math.Tan(FieldOfView / 2)) * 2;

            //figure out the minimum height for the camera
            layout_min = 1 / (float)Math.Tan(horizRadFOV / 2);
            // layout_min is the height at which the horizontal view spans ±1, about 1/tan(36.4°) ≈
            // 1.36 in that example.
            float cameraHeight = Math.Max(vertMeterFOV, layout_min);

            lock (eyeLock)
            {
                // The camera's position.
                toSet[0] = new Vector3(0.0f, cameraHeight, vertMeterFOV);

                // The point to look at.
                toSet[1] = new Vector3(0, 0, 0);
                GetUpVector(ref toSet);
            }
        }

        public void ActiveLaunchCamera(float milTimer)
        {
            Track_OrigPos = new Vector3[3];
            Track_FinalPos = new Vector3[3];

            GetCameraSettingsOrtho(ref this.Track_OrigPos);
            this.Track_FinalPos[1] = Track_OrigPos[1];
            // The end eye is a quarter of the orthographic eye and the start eye is 4.2 times it,
            // both on one line through the origin. The start up vector from GetCameraSettingsOrtho
            // therefore still fits.
            this.Track_FinalPos[0] = (Track_OrigPos[0]+Track_OrigPos[1])/4.0f;
            Track_OrigPos[0] *= 4.2f;

            GetUpVector(ref this.Track_FinalPos);

            this.trackTimer = new Timer();
            this.trackTimer.Loop = false;
            this.trackTimer.MillisecondsUntilExpire = milTimer;

            trackTimer.ExpiredEvent += new TimerExpiredHandler(trackTimer_ExpiredEvent);
            trackTimer.Start();

            // The lens widens from 5° to 45° as the camera closes in.
            OriginalProj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(5), Trunk.Inst.GraphicsDevice.Viewport.AspectRatio, 0.01f, 100f);

            FinalProj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45), Trunk.Inst.GraphicsDevice.Viewport.AspectRatio, 0.01f, 100f);

            Trunk.Inst.MGC.CameraTrack = true;
        }

        public void ActivateEndGameCamera(float milTimer)
        {
            //starting point is ending point
            for (int a = 0; a < Track_FinalPos.Length; a++)
                this.Track_OrigPos[a] = Track_FinalPos[a];

            // Eye and target rise together by 0.2, so the view direction and tilt stay the same.
            this.Track_FinalPos[0] += new Vector3(0, 0.2f, 0);
            this.Track_FinalPos[1] += new Vector3(0, 0.2f, 0);



            GetUpVector(ref this.Track_FinalPos);

            // With both ends equal, the projection holds still during this move.
            OriginalProj = FinalProj;
            this.trackTimer.MillisecondsUntilExpire = milTimer;
            TimerManager.Instance.Restart(trackTimer);

            Trunk.Inst.MGC.CameraTrack = true;
        }

        void trackTimer_ExpiredEvent(Timer timer)
        {
        }

        void GetCameraSettingsTrack(ref Vector3[] cameraSettings)
        {
            // Only eye and target are interpolated; up is rebuilt from them.
            for (int a = 0; a < 2; a++)
            {
                lock (eyeLock)
                    cameraSettings[a] = trackTimer.Vector3Lerp(Track_OrigPos[a], Track_FinalPos[a]);
            }

                GetUpVector(ref cameraSettings);
        }

        public Vector3 Eye
        {
            get 
            {
                Vector3 temp;
                lock (eyeLock)
                {
                    temp = cameraSettings[0];
                }
                return temp;
            }
        }
        object eyeLock;
    }
}
