/// <summary>
/// A lazily created shared counter whose Up returns 1, 2, 3 and so on, one number per call.
/// </summary>
class InstanceCounter
{
  private static InstanceCounter m_inst;
  private uint m_count;

  public uint Up()
  {
    return m_count++;
  }

  public static InstanceCounter Instance()
  {
    if(m_inst == null)
    {
      m_inst = new InstanceCounter();
    }
    return m_inst;
  }

  private InstanceCounter()
  {
    m_count = 1;
  }
}
