using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Lanralin.Engine;
using Lanralin.Game;
using Xunit;

namespace Lanralin.Tests
{
    /// <summary>
    /// The real game, run by its own loop on one thread (SDL wants every call there). Tests hand
    /// it work, which runs at the start of the next update, and press keys through SDL's event queue.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private class HookedPositron : Positron
        {
            public readonly ConcurrentQueue<Action> Work = new ConcurrentQueue<Action>();

            protected override void Update(GameTime gameTime)
            {
                while (Work.TryDequeue(out Action action))
                    action();
                base.Update(gameTime);
            }
        }

        private readonly HookedPositron game;
        private readonly Thread thread;
        public Exception Failure;
        public volatile bool Exited;

        public GameFixture()
        {
            ManualResetEventSlim created = new ManualResetEventSlim();
            HookedPositron g = null;
            thread = new Thread(() =>
            {
                try
                {
                    g = new HookedPositron();
                    created.Set();
                    g.Run();
                }
                catch (Exception e)
                {
                    Failure = e;
                    created.Set();
                }
                Exited = true;
            }) { IsBackground = true };
            thread.Start();
            created.Wait();
            game = g;
            Run(() => 0);
        }

        /// <summary>Runs f on the game's thread before its next update and returns its result.</summary>
        public T Run<T>(Func<T> f)
        {
            if (Thread.CurrentThread == thread)
                return f();
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            game.Work.Enqueue(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            while (!done.Wait(100))
            {
                if (Exited)
                {
                    if (Failure != null)
                        throw new InvalidOperationException("the game has stopped", Failure);
                    return result;
                }
            }
            if (error != null)
                throw new InvalidOperationException("failed on the game thread", error);
            return result;
        }

        public void Run(Action a)
        {
            Run(() => { a(); return 0; });
        }

        /// <summary>Waits, in game frames, until the condition holds on the game's thread.</summary>
        public bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition))
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>Lets count frames pass, or fewer if the game quits.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count && !Exited; i++)
                Run(() => 0);
        }

        [StructLayout(LayoutKind.Explicit, Size = 56)]
        private struct SdlKeyboardEvent
        {
            [FieldOffset(0)] public uint Type;
            [FieldOffset(12)] public byte State;
            [FieldOffset(20)] public int Sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(ref SdlKeyboardEvent e);

        /// <summary>Presses and releases a key, as SDL reports it to MonoGame.</summary>
        public void Press(Keys key)
        {
            int sym;
            switch (key)
            {
                case Keys.Enter: sym = 13; break;
                case Keys.Tab: sym = 9; break;
                case Keys.Escape: sym = 27; break;
                case Keys.Space: sym = 32; break;
                case Keys.Right: sym = 0x4000004F; break;
                case Keys.Left: sym = 0x40000050; break;
                case Keys.Down: sym = 0x40000051; break;
                case Keys.Up: sym = 0x40000052; break;
                default:
                    sym = key >= Keys.A && key <= Keys.Z ? 'a' + (key - Keys.A) : '0' + (key - Keys.D0);
                    break;
            }
            // SDL's queue is read once a frame drawn, which may hold several updates: each change
            // is waited for, so that the game's updates see the key down and then up.
            SdlKeyboardEvent e = new SdlKeyboardEvent { Type = 0x300, State = 1, Sym = sym };
            SDL_PushEvent(ref e);
            WaitFor(() => Keyboard.GetState().IsKeyDown(key), 2);
            Frames(2);
            e.Type = 0x301;
            e.State = 0;
            SDL_PushEvent(ref e);
            WaitFor(() => Keyboard.GetState().IsKeyUp(key), 2);
            Frames(2);
        }

        public void Type(string text)
        {
            foreach (char c in text)
                Press(c == ' ' ? Keys.Space : char.IsDigit(c) ? Keys.D0 + (c - '0') : Keys.A + (char.ToLower(c) - 'a'));
        }

        /// <summary>A screen's current state, which bxScreen keeps to itself.</summary>
        public static int State(bxScreen screen)
        {
            return (int)typeof(bxScreen).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>A private field of the game's own classes.</summary>
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public void Dispose()
        {
            if (!Exited)
                game.Work.Enqueue(() => game.Exit());
            thread.Join(5000);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
