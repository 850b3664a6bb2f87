namespace VeltaDex.Head
{
    /// <summary>
    /// The bytes one head takes for one fire: every nozzle's value for one pixel column.
    /// </summary>
    public class HeadLoad
    {
        private byte[] loadData;

        public HeadLoad(int sizeInBytes)
        {
            loadData = new byte[sizeInBytes];
        }

        public byte[] LoadData
        {
            get { return loadData; }
        }

        public int Count
        {
            get { return loadData.Length; }
        }

        public byte this[int index]
        {
            get { return loadData[index]; }
            set { loadData[index] = value; }
        }

        public void Clear()
        {
            System.Array.Clear(loadData, 0, loadData.Length);
        }
    }
}
