/*
 * Wraps a value so a using block can end it. Dispose first runs the optional callback on the
 * value, then disposes the value itself if it implements IDisposable. Each call to Dispose repeats
 * both steps.
 */
using System;

namespace TorlaRio.Core {
    public class DisposableObject<T> : IDisposable {
        Action<T> OnDispose;
        public DisposableObject(T obj, Action<T> disposeCallBack) {
            Object = obj;
            OnDispose = disposeCallBack;
        }
        public DisposableObject(T obj) : this(obj, null) { }

        public T Object { get; private set; }
        
        public void Dispose() {
            if(OnDispose != null) {
                OnDispose(Object);
            }
            if(Object is IDisposable) {
                (Object as IDisposable).Dispose();
            }
        }
    }
}
