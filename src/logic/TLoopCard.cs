/*
 * Holds one loop card's fixed electrical values and its name. Every value but the name is set once
 * through a constructor and afterwards only read.
 */
using System.Windows.Forms;

namespace talverio.logic
{
    public class TLoopCard
    {
        //collection vars
        float vs;
        float vse;
        float vlc;
        float rlc;
        float imax;
        float kqdf;
        float kadf;
        float icard;
        string name;

        /// <summary>
        /// The parameter order differs from the field order: imax comes after kqdf and kadf.
        /// Callers passing positional arguments must follow this order.
        /// </summary>
        public TLoopCard(
            float _vs,
            float _vse,
            float _vlc,
            float _rlc,
            float _kqdf,
            float _kadf,
            float _imax,
            float _icard,
            string _name)
        {
            vs = _vs;
            vse = _vse;
            vlc = _vlc;
            rlc = _rlc;
            kqdf = _kqdf;
            kadf = _kadf;
            imax = _imax;
            icard = _icard;
            name = _name;
        }

        /// <summary>
        /// Copies every field. Strings are immutable, so setting Name on either instance later
        /// leaves the other unchanged.
        /// </summary>
        public TLoopCard(TLoopCard copy)
        {
            vs = copy.vs;
            vse = copy.vse;
            vlc = copy.vlc;
            rlc = copy.rlc;
            kqdf = copy.kqdf;
            kadf = copy.kadf;
            imax = copy.imax;
            icard = copy.icard;
            name = copy.name;
        }

        public float Vs
        {
            get
            {
                return vs;
            }
        }

        public float Vse
        {
            get
            {
                return vse;
            }
        }

        public float Vlc
        {
            get
            {
                return vlc;
            }
        }

        public float Rlc
        {
            get
            {
                return rlc;
            }
        }

        public float Kqdf
        {
            get
            {
                return kqdf;
            }
        }

        public float Kadf
        {
            get
            {
                return kadf;
            }
        }

        public float Imax
        {
            get
            {
                return imax;
            }
        }

        public float Icard
        {
            get
            {
                return icard;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            // Name is the only member that can change after construction.
            set
            {
                name = value;
            }
        }
    }
}
