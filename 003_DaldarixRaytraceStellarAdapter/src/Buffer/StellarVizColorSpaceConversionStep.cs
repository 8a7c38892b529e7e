/*
 * Wraps a graph color-space conversion step defined by a mode and a 3×3 matrix given as three
 * Float3 rows. Values sit in fields until CreateStep builds the graph step from them. After that,
 * each property setter also pushes its new value into the live step.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizColorSpaceConversionStep : StellarVizStep    {
        private StellarColorSpace _mode;
        /// <summary>
        /// Matrix rows are kept as Float3 and copied component by component into StellarFloat3
        /// whenever they are handed to the graph.
        /// </summary>
        private Float3 _cRow1;
        private Float3 _cRow2;
        private Float3 _cRow3;

        public StellarVizColorSpaceConversionStep(StellarColorSpace mode, Float3 cRow1, Float3 cRow2, Float3 cRow3)
        {
            _mode = mode;
            _cRow1 = cRow1;
            _cRow2 = cRow2;
            _cRow3 = cRow3;
        }

        public StellarColorSpace Mode { 
            get => _mode;
            // While no step exists, the null-conditional call makes this a field-only update, and
            // CreateStep later reads the stored mode.
            set
            {
                _mode = value;
                ((StellarColorSpaceConversionStep?)Step)?.SetColorSpace(_mode);
            }
        }
        public Float3 CRow1
        {
            get => _cRow1;
            // The graph only accepts the whole matrix, so changing one row resends all three,
            // taking the other two unchanged from their fields; CRow2 and CRow3 do the same.
            set
            {
                _cRow1 = value;
                ((StellarColorSpaceConversionStep?)Step)?.SetColorMatrix(new StellarFloat3(_cRow1.X, _cRow1.Y, _cRow1.Z),
                    new StellarFloat3(_cRow2.X, _cRow2.Y, _cRow2.Z),
                    new StellarFloat3(_cRow3.X, _cRow3.Y, _cRow3.Z));
            }
        }

        public Float3 CRow2
        {
            get => _cRow2;
            set
            {
                _cRow2 = value;
                ((StellarColorSpaceConversionStep?)Step)?.SetColorMatrix(new StellarFloat3(_cRow1.X, _cRow1.Y, _cRow1.Z),
                    new StellarFloat3(_cRow2.X, _cRow2.Y, _cRow2.Z),
                    new StellarFloat3(_cRow3.X, _cRow3.Y, _cRow3.Z));
            }
        }
        public Float3 CRow3
        {
            get => _cRow3;
            set
            {
                _cRow3 = value;
                ((StellarColorSpaceConversionStep?)Step)?.SetColorMatrix(new StellarFloat3(_cRow1.X, _cRow1.Y, _cRow1.Z),
                    new StellarFloat3(_cRow2.X, _cRow2.Y, _cRow2.Z),
                    new StellarFloat3(_cRow3.X, _cRow3.Y, _cRow3.Z));
            }
        }

        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds from the first input's current step and the stored mode and rows, so values set
        /// before creation carry over.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ColorSpaceConversionStep(Inputs[0].Step, _mode, new StellarFloat3(_cRow1.X, _cRow1.Y, _cRow1.Z),
                new StellarFloat3(_cRow2.X, _cRow2.Y, _cRow2.Z),
                new StellarFloat3(_cRow3.X, _cRow3.Y, _cRow3.Z));
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ColorSpaceConversionStep;
        }
    }
}
