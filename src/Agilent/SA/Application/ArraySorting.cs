/*
 * Sorts a double array into ascending order in place by swapping neighbours, and can move one or
 * two companion arrays in step so entries at the same index stay paired. Equal keys are never
 * swapped, so their order is kept.
 */
namespace Agilent.SA.Application {
  public class ArraySorting {

    public ArraySorting() { }
      //simple algorithm
      public void StableIncremental(double[] keyArray)
      {
          // An empty or one-element array skips the loop. After any swap the scan restarts at
          // index 0, so [3,1,2] becomes [1,3,2] and then [1,2,3], and a pass with no swap ends the
          // sort.
          for (int i = 0; i < keyArray.Length - 1; i++)
          {
              if (keyArray[i + 1]< keyArray[i])
              {
                  double swap = keyArray[i];
                  keyArray[i] = keyArray[i + 1];
                  keyArray[i + 1] = swap;
                  i = -1;
              }
          }

      }


      public void StableIncremental(double[] keyArray, double[] arrayTwo)  
      {
          // arrayTwo must be at least as long as keyArray.
          for (int i = 0; i < keyArray.Length - 1; i++)
          {
              if (keyArray[i + 1] < keyArray[i])
              {
                  double swap = keyArray[i];
                  double swapTwo = arrayTwo[i];
                  keyArray[i] = keyArray[i + 1];
                  keyArray[i + 1] = swap;
                  arrayTwo[i] = arrayTwo[i + 1];
                  arrayTwo[i + 1] = swapTwo;
                  i = -1;
              }
          }


      }

      public void StableIncremental(double[] keyArray, double[] arrayTwo, double[] arrayThree)
      {
          for (int i = 0; i < keyArray.Length - 1; i++)
          {
              if (keyArray[i + 1] < keyArray[i])
              {
                  double swap = keyArray[i];
                  double swapTwo = arrayTwo[i];
                  double swapThree = arrayThree[i];

                  keyArray[i] = keyArray[i + 1];
                  keyArray[i + 1] = swap;
                  arrayTwo[i] = arrayTwo[i + 1];
                  arrayTwo[i + 1] = swapTwo;
                  arrayThree[i] = arrayThree[i + 1];
                  arrayThree[i + 1] = swapThree;
                  i = -1;
              }
          }


      }


  }
}
