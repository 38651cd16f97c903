using System;

using Agilent.IQ.IQT; 

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// Carries the product whose qualification is requested. It is set once at construction.
    /// </summary>
    public class ProductEventArgs : EventArgs
    {
        private Product product;

        public Product ProductObj
        {
            get { return product; }
        }

        public ProductEventArgs(Product product)
        {
            this.product = product;
        }
    }
}
