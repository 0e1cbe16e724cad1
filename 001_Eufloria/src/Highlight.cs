/*
 * Eases a highlight size for an entity. Each SetActive moves Size 30% toward a target and marks it
 * active. Update shrinks it by 30% when no SetActive came since the last Update, then clears the
 * mark.
 */
namespace Eufloria
{
    class Highlight
    {
	    float mMaxSize;
	    float mSize;
	    bool mActive;
	    GameEntity mEntity;


	    internal GameEntity Entity
	    {
		    get
		    { 
			    return mEntity; 
		    } 
		    set
		    { 
			    mEntity = value; 
		    } 
	    }


	    public float Size
	    {
		    get
		    {
			    return mSize;
		    }
            set
            {
                mSize = value;
            }
	    }

	    public float MaxSize
	    {
		    get
		    {
			    return mMaxSize;
		    }
            set
            {
                mMaxSize = value;
            }
	    }


	    public void SetActive(float destSize)
	    {
		    mMaxSize = destSize;
		    mSize += (destSize - mSize) * 0.3f;
		    mActive = true;
	    }


	    public void Update(float time)
	    {
		    // SetActive must be called each frame before Update for the highlight to hold;
		    // otherwise a size of 10 decays to 7, then 4.9.
		    if (!mActive)
			    mSize *= 0.7f;
		    mActive = false;
	    }
    }
}
