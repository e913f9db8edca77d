/*
 * Holds a fixed-size float array that can be read by index. The params constructor keeps the array
 * it is given, so if a caller passes an array, that caller's later writes show through the
 * indexer.
 */
namespace DataBinding
{
    public class TransitionalVector
    {
        public enum AnimationMode { Linear = 0, Smooth = 1, SpringDamp = 2, PID = 3 };

        private float[] values;

        public TransitionalVector(params float[] values)
        {
            this.values = values;
        }

        public TransitionalVector(int size)
        {
            this.values = new float[size];
        }

        public float this[int index]
        {
            get { return this.values[index]; }
        }

        public void Update(float deltaTime)
        {
        }
    }
}
