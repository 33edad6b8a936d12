/*
 * Exception that carries, in SectionsNeeded, how many sections were needed.
 */
using System;
namespace evdaro.Reports {
    public class NoSpaceForSectionsException : Exception {
        public int SectionsNeeded;
        public NoSpaceForSectionsException(int sectionsNeeded) {
            this.SectionsNeeded = sectionsNeeded;
        }
    }
}
