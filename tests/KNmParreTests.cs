using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmParreBD.Tests
{
    public class KNmParreTests
    {
        [Fact]
        public void LlamadaAntesDeSetAppserverFallaComoCOMException()
        {
            var parre = new KNmParre();
            Assert.Throws<COMException>(() => parre.BuscarFechaServidor());
        }
    }
}
