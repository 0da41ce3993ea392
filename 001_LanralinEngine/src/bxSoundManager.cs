/*
 * Acts as a screen that keeps MediaPlayer playing either a theme song or a playlist. Each Update
 * adds the frame time to startTime, and once it exceeds 1000 while MediaPlayer is stopped, the
 * theme restarts if it was the last thing played; otherwise the index advances and that playlist
 * track plays. PlayTheme and PlaySong reset startTime, so a track is not restarted within 1000
 * time units of starting.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Lanralin.Engine
{
    public class bxSoundManager : bxScreen
    {
        private Song themeSong;
        private float startTime;
        public bool repeat;
        public List<Song> playlist;
        public int index;
        public bool playTheme;
        public bool playSong;
        public bool themePlaying;
        public bool songPlaying;

        public override void Initialize()
        {
            // Default values
            isActive = true;
            stopDraw = false;
            stopUpdate = false;
            index = 0;
            repeat = true;
            playTheme = false;
            playSong = false;
            themePlaying = false;
            songPlaying = false;
            playlist = new List<Song>();

            MediaPlayer.Volume = 0.9f; // 90%
            MediaPlayer.IsRepeating = false;

            try
            {
                // A failed load is ignored and leaves themeSong unset.
                themeSong = bxGame.content.Load<Song>("audio\\0");
            }
            catch { }
        }

        public override void Update()
        {
            base.Update();

            startTime += bxGame.deltaTime; // To eliminate accidental skipping

            if (startTime > 1000 && MediaPlayer.State == MediaState.Stopped)
            {
                if (themePlaying == true)
                {
                    PlayTheme();
                }
                else
                {
                    // Advance runs before PlaySong, so with two or more tracks the first automatic
                    // start plays index 1. With an empty playlist PlaySong returns without
                    // resetting startTime, so this branch runs every frame until a track is added.
                    Advance();
                    PlaySong();
                }
            }
        }

        public void Clear()
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Stop();
            }

            // index is kept; the next Advance wraps it to 0 on an empty list.
            playlist.Clear();
        }

        public void Shuffle()
        {
            playlist.Shuffle();
        }

        public void Add(string track)
        {
            playlist.Add(bxGame.content.Load<Song>(@"audio\" + track));
        }

        public void Advance()
        {
            index++;

            // Wraps back to 0 after the last track, and past the end of a shorter or empty list.
            if (index >= playlist.Count)
            {
                index = 0;
            }
        }

        public void PlayTheme()
        {
            songPlaying = false;
            MediaPlayer.Play(themeSong);
            themePlaying = true;
            startTime = 0;
        }

        public void PlaySong()
        {
            if (playlist.Count == 0)
            {
                return;
            }

            themePlaying = false;
            MediaPlayer.Play(playlist[index]);
            songPlaying = true;
            startTime = 0;
        }
    }
}
