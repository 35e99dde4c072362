/*
 * Holds the Screen a device draws on; the constructor throws ArgumentNullException when IsNull
 * reports the screen missing.
 */
using System;
using System.Runtime.CompilerServices;

namespace Pelredex.Graphics {
    public sealed class Device {
        public readonly Screen Screen;

        public Device(Screen screen) {
            if (screen.IsNull()) {
                throw new ArgumentNullException();
            }
            this.Screen = screen;
        }
    }
}
