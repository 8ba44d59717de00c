/*
 * EventArgs that carries one value of any type in the public eventdata field.
 */
using System;

namespace Reef
{
    public class TEventArgs<T>: EventArgs
    {
        public T eventdata;

		public TEventArgs ( T data )
		{
            eventdata = data;
		}
	}
}
