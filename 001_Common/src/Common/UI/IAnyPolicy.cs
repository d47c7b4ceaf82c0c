namespace Common.UI
{
  // Interface that an object implements if it supports the
  // Get() and Set() pattern.
  internal interface IAnyPolicy<T>
  {
    T Get();
    void Set(T a);
  }
}
