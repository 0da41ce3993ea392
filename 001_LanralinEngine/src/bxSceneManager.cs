/*
 * Hands out rising integer ids for new bxScene objects kept in a dictionary; removed ids are not
 * reused, and removing an unknown id does nothing.
 */
using System.Collections.Generic;

namespace Lanralin.Engine
{
    public class bxSceneManager
    {
        public Dictionary<int, bxScene> scenes;
        private int index;

        public bxSceneManager()
        {
            index = 0;
            scenes = new Dictionary<int, bxScene>();
        }

        public int Add()
        {
            scenes.Add(index, new bxScene());
            return index++;
        }

        public void Remove(int inIndex)
        {
            scenes.Remove(inIndex);
        }
    }
}
