/*
 * Runs a flickering Gabor-patch stimulus in a Unity scene, driven by a Bluetooth SPP server object
 * held in Main. Start loads two sprite sets for each of five spatial-frequency slots from
 * Resources: a normal set and one with its two color lists swapped. It gives the GaborFlicker
 * component on this object and the photosensor patch their per-frame on/off patterns, positions
 * the patch for the left or right eye, picks the slot from Main.contrastGaborParam.cpd and reports
 * the start to the server. Each Update then polls the server for eye-position and stop commands
 * and advances a frame-counted state machine. That machine alternates rest and stimulation blocks
 * until GaborFlicker reports no next sprite, then loads the Blank scene. UpdatePC and
 * UpdateAndroid hold a keyboard- and controller-driven variant of the same state machine.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GaborController : MonoBehaviour
{
	/// <summary>
	/// Starts at END, but Start always replaces it with CALIBRATE_INTERPUPIL_DISTANCE or REST
	/// before the first Update runs.
	/// </summary>
	private State mState = State.END;

	/// <summary>
	/// Durations are in whole seconds and are turned into frame counts by multiplying by FPS, so
	/// real timing holds only when the target frame rate is reached.
	/// </summary>
	public int RESTING_SEC = 1;
	public int STIMULI_SEC = 1;
	/// <summary>
	/// Flicker rates passed to PatternArray.getPatternArray, together with STIMULI_SEC and FPS, to
	/// build the per-frame patterns of the Gabor patch and the photosensor patch.
	/// </summary>
	public int STIMULI_FREQ_HZ = 10;
	public int PHOTOSENSOR_FREQ_HZ = 30;

	/// <summary>
	/// Also applied as Application.targetFrameRate in Start; every frame count in the state
	/// machines is derived from it.
	/// </summary>
	public int FPS = 60;
	/// <summary>
	/// Must equal the lengths of gaborRgb1 and gaborRgb2, since sprite index i reads element i of
	/// both lists.
	/// </summary>
	const int TOTAL_GABOR_PATCH_NUM = 10;
	/// <summary>
	/// Paired color values written into each sprite filename. The pairs mirror each other around
	/// mid-gray: index 0 is 128/128 and index 9 is 250/5. The reversed sprite swaps the two lists.
	/// </summary>
	int[] gaborRgb1 = { 128, 128, 129, 130, 133, 138, 148, 168, 209, 250 };
	int[] gaborRgb2 = { 128, 127, 126, 125, 122, 117, 107, 87, 46, 5 };
	/// <summary>
	/// Parallel arrays indexed by cpd slot 0..4, giving the Resources subfolder and the frequency
	/// written into the filename. Their length must match the 5 used to size the sprite arrays.
	/// </summary>
	string [] gaborCpdFolderName = {"cpd_0_5", "cpd_1_0", "cpd_2_0", "cpd_4_0", "cpd_8_0"};
	float [] gaborCpdFreq = {0.05f, 0.09f, 0.18f, 0.36f, 0.73f};
	
	/// <summary>
	/// These constants are formatted into every filename in Start, so they must agree with the
	/// asset names under Resources.
	/// </summary>
	const string GABOR_IMAGE_PREFIX = "gabor-gaussian";
	const int GABOR_IMAGE_SIZE = 385;
	const float GABOR_STANDARD_DEVIATION = 100.0f;
	const float GABOR_PHASE = 0.0f;
	/// <summary>
	/// Base x positions for the two eyes; the translate methods add the received x offset to them.
	/// </summary>
	const float DEFAULT_LEFT_X_POS_OFFSET = -6.65f;
	const float DEFAULT_LEFT_Y_POS_OFFSET = 0.0f;
	const float DEFAULT_RIGHT_X_POS_OFFSET = 6.65f;
	const float DEFAULT_RIGHT_Y_POS_OFFSET = 0.0f;
	
	private PatternArray patternArray;
	private GaborFlicker gaborPatch;
	private GaborControllerBg gaborBg;
	private PhotosensorPatch photosensorPatch;
	/// <summary>
	/// Counts frames on which the flicker pattern is on. Odd values draw the normal sprite and even
	/// values draw the reversed one. Starting at 1 makes the first on-frame normal, and because it
	/// is never reset, the alternation carries over from one block to the next.
	/// </summary>
	private int stimuliFrameSequenceIdx = 1;

	/// <summary>
	/// Frames spent in the current state; every state transition sets it back to 0.
	/// </summary>
	private int frameCounter;

	/// <summary>
	/// Indexed [cpd slot][sprite index], sized 5 x TOTAL_GABOR_PATCH_NUM. The reverse array mirrors
	/// this layout with the color lists swapped.
	/// </summary>
	private Sprite[][] gaborSprite;
	private Sprite[][] gaborSpriteReverse;

	private string GABOR_RESOURCE_FOLDER = "gabor-gaussian";

	private float GABOR_IMAGE_ORIENTATION;

	/// <summary>
	/// Overwritten for each cpd slot in Start while the filenames are built.
	/// </summary>
	private float GABOR_FREQ_PER_PIXEL = 0.05f;
	
	/// <summary>
	/// If cpd matches none of the five values, this keeps its previous value, which is 0 the first
	/// time.
	/// </summary>
	private int spriteIdxToUse;
	
	AndroidJavaObject jo;
	
	/// <summary>
	/// Reused every frame by Update for the polled command and its parameters.
	/// </summary>
	string command;
	string[] args;
	
	/// <summary>
	/// Runs once before the first Update. gaborPatch must be fetched before the translate calls,
	/// because they move its transform. The start response is sent only after all the setup steps.
	/// </summary>
	void Start()
	{
		// The pattern arrays and block lengths below are computed in frames at this rate.
		Application.targetFrameRate = FPS;

		// GameObject.Find returns null when no active object has the name, so the scene needs
		// active objects named gabor_patch_bg and photosensor_patch carrying these components.
		gaborBg = GameObject.Find("gabor_patch_bg").GetComponent<GaborControllerBg> ();

		photosensorPatch = GameObject.Find("photosensor_patch").GetComponent<PhotosensorPatch> ();

		print("Total gabor images: " + TOTAL_GABOR_PATCH_NUM);

		// The outer size of 5 matches gaborCpdFolderName and gaborCpdFreq.
		gaborSprite = new Sprite[5][];
		for (int i=0; i<gaborSprite.Length; i++)
		{
			gaborSprite[i] = new Sprite[TOTAL_GABOR_PATCH_NUM];
		}

		gaborSpriteReverse = new Sprite[5][];
		for (int i=0; i<gaborSpriteReverse.Length; i++)
		{
			gaborSpriteReverse[i] = new Sprite[TOTAL_GABOR_PATCH_NUM];
		}

		// Read once; the filenames, and so the loaded sprites, depend on this orientation.
		GABOR_IMAGE_ORIENTATION = Main.contrastGaborParam.orientation;
		
		for (int a=0; a<5; a++)
		{
			GABOR_FREQ_PER_PIXEL = gaborCpdFreq [a];

			for (int i=0; i<TOTAL_GABOR_PATCH_NUM; i++)
			{
				// InvariantCulture keeps '.' as the decimal separator on any device locale, so the
				// name matches the asset. Example for slot 0, index 9 and orientation 45:
				// gabor-gaussian-45.00-385-100.00-0.05-0.00-128-128-128-250-250-250-5-5-5.
				string spriteCpdFilename = string.Format(CultureInfo.InvariantCulture, "{0}-{1:0.00}-{2:0}-{3:0.00}-{4:0.00}-{5:0.00}-128-128-128-{6:0}-{7:0}-{8:0}-{9:0}-{10:0}-{11:0}",
				                                         GABOR_IMAGE_PREFIX, GABOR_IMAGE_ORIENTATION, GABOR_IMAGE_SIZE, GABOR_STANDARD_DEVIATION, GABOR_FREQ_PER_PIXEL, GABOR_PHASE,
				                                         gaborRgb1[i], gaborRgb1[i], gaborRgb1[i],
				                                         gaborRgb2[i], gaborRgb2[i], gaborRgb2[i]);

				// Same name with the two color triples swapped; the example above ends in
				// -5-5-5-250-250-250.
				string spriteCpdReverseFilename = string.Format(CultureInfo.InvariantCulture, "{0}-{1:0.00}-{2:0}-{3:0.00}-{4:0.00}-{5:0.00}-128-128-128-{6:0}-{7:0}-{8:0}-{9:0}-{10:0}-{11:0}",
				                                                GABOR_IMAGE_PREFIX, GABOR_IMAGE_ORIENTATION, GABOR_IMAGE_SIZE, GABOR_STANDARD_DEVIATION, GABOR_FREQ_PER_PIXEL, GABOR_PHASE,
				                                                gaborRgb2[i], gaborRgb2[i], gaborRgb2[i],
				                                                gaborRgb1[i], gaborRgb1[i], gaborRgb1[i]);

				print("Loading gabor image: " + spriteCpdFilename);
				// Resources.Load returns null when no asset exists at the path, so a missing file
				// leaves a null entry instead of failing here.
				gaborSprite[a][i] = Resources.Load<Sprite> (GABOR_RESOURCE_FOLDER+"/"+gaborCpdFolderName[a]+"/"+spriteCpdFilename);
				print("Loading gabor reverse image: " + spriteCpdReverseFilename);
				gaborSpriteReverse[a][i] = Resources.Load<Sprite> (GABOR_RESOURCE_FOLDER+"/"+gaborCpdFolderName[a]+"/"+spriteCpdReverseFilename);
			}
		}

		// Both patterns come from one PatternArray with the same duration and FPS and differ only
		// in frequency. Both are stepped once per stimulation frame.
		patternArray = new PatternArray ();
		gaborPatch = gameObject.GetComponent<GaborFlicker> ();
		gaborPatch.setPatternArray (patternArray.getPatternArray (STIMULI_FREQ_HZ, STIMULI_SEC, FPS));
		gaborPatch.setSprite(gaborSprite[0]);
		gaborPatch.setSpriteReverse(gaborSpriteReverse[0]);
		gaborPatch.setSpriteRenderer(this.gameObject.GetComponent<SpriteRenderer>());
		
		photosensorPatch.setPatternArray (patternArray.getPatternArray (PHOTOSENSOR_FREQ_HZ, STIMULI_SEC, FPS));

		// Both overlays start hidden; nothing becomes visible until a stimulation block begins.
		gaborBg.hide ();
		photosensorPatch.hide ();

		print("Direction: " + Main.contrastGaborParam.StimuliDirection);
		print("Cpd: " + Main.contrastGaborParam.cpd);
		// Exact, case-sensitive match. Any other direction leaves the patch at its scene position.
		if (string.Compare(Main.contrastGaborParam.StimuliDirection, "left") == 0)
		{
			print("Showing left patch...");
			this.TranslateGaborPatchLeft(Main.contrastGaborParam.LeftEyeXPosOffset, Main.contrastGaborParam.LeftEyeYPosOffset);
		}
		else if (String.Compare(Main.contrastGaborParam.StimuliDirection, "right") == 0)
		{
			print("Showing right patch...");
			this.TranslateGaborPatchRight(Main.contrastGaborParam.RightEyeXPosOffset, Main.contrastGaborParam.RightEyeYPosOffset);
		}

		// Exact float comparison picks the slot; for example, cpd 4.0 selects slot 3, whose folder
		// is cpd_4_0.
		if (Main.contrastGaborParam.cpd == 0.5f)
		{
			spriteIdxToUse = 0;
		}
		else if (Main.contrastGaborParam.cpd == 1.0f)
		{
			spriteIdxToUse = 1;
		}
		else if (Main.contrastGaborParam.cpd == 2.0f)
		{
			spriteIdxToUse = 2;
		}
		else if (Main.contrastGaborParam.cpd == 4.0f)
		{
			spriteIdxToUse = 3;
		}
		else if (Main.contrastGaborParam.cpd == 8.0f)
		{
			spriteIdxToUse = 4;
		}
		
		// Resets the patch, installs the chosen slot in place of slot 0, blanks it and zeroes the
		// counters, so the first block starts from a clean state.
		gaborPatch.reset();
		gaborPatch.setSprite(gaborSprite[spriteIdxToUse]);
		gaborPatch.setSpriteReverse(gaborSpriteReverse[spriteIdxToUse]);
		gaborPatch.drawBlankSprite();
		gaborBg.hide ();
		photosensorPatch.hide ();
		photosensorPatch.resetFrameCounter();
		frameCounter = 0;

		// Calibration previews the patch until a stop command arrives; otherwise the run opens
		// with a rest block.
		if (Main.contrastGaborParam.IsCalibrateInterpupilDistance)
		{
			mState = State.CALIBRATE_INTERPUPIL_DISTANCE;
		}
		else
		{
			mState = State.REST;
		}

		// Reports readiness only after all the setup above has run.
		Main.bluetoothSppServer.Call("SendStartStimuliResponse", new object[] {true});
	}
	
	/// <summary>
	/// Handles at most one server command per frame, then advances the state machine once.
	/// </summary>
	void Update()
	{
		// A command that matches none of the three branches below is not cleared here, so it is
		// polled again on the next frame.
		command = Main.bluetoothSppServer.Call<string>("GetVisualStimuliCommand");
		if (command.Length > 0)
		{
			if (String.Compare("visual_stimuli_left_eye_pos", command) == 0)
			{
				args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
				// Cleared before parsing, so the command runs once and not on every frame, even when
				// float.Parse throws on malformed text or fewer than two parameters.
				Main.bluetoothSppServer.Call("ClearData");
				// For example, '0.5' and '-1' place the left patch at (-6.15, -1, 0).
				float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
				float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

				print("left eye xPos: " + xPos);
				print("left eye yPos: " + yPos);
				
				TranslateGaborPatchLeft(xPos, yPos);
			}
			else if (String.Compare("visual_stimuli_right_eye_pos", command) == 0)
			{
				args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
				Main.bluetoothSppServer.Call("ClearData");
				// Same as the left branch but relative to the right base x: '0.5' gives x = 7.15.
				float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
				float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

				print("right eye xPos: " + xPos);
				print("right eye yPos: " + yPos);
				
				TranslateGaborPatchRight(xPos, yPos);
			}
			else if (String.Compare("stop_stimuli", command) == 0)
			{
				print("Stopping gabor stimuli!");
				print("Loading Blank placeholder scene...");
				// The response is sent and the data cleared before the scene change is requested.
				Main.bluetoothSppServer.Call("SendStopStimuliResponse", new object[] {true});
				Main.bluetoothSppServer.Call("ClearData");
				SceneManager.LoadScene("Blank");
			}
		}

		switch (mState)
		{
			// PreviewGaborPatch rereads cpd every frame, so a change in
			// Main.contrastGaborParam.cpd shows up immediately.
			case State.CALIBRATE_INTERPUPIL_DISTANCE:
				PreviewGaborPatch();
				break;

			case State.PREPARE:
				// The post-increment compares the old count, so the state is left once the count
				// passes 3*FPS, on the 182nd frame at 60 FPS.
				if (frameCounter++ > (3 * FPS))
				{
					frameCounter = 0;
					mState = State.REST;
				}
				break;
			case State.STIMULATION:
				// Draws for STIMULI_SEC*FPS frames (counts 0..59 at the defaults); the next frame
				// ends the block without drawing.
				if (frameCounter++ < (STIMULI_SEC * FPS))
				{
					gaborBg.show ();
					
					// Each call consumes the next pattern entry; a value of 1 means the patch is
					// on this frame.
					if (gaborPatch.getNextPatternArray() == 1)
					{
						// Alternating the normal and reversed sprite on successive on-frames
						// produces contrast reversal.
						if (stimuliFrameSequenceIdx++ % 2 == 1)
						{
							gaborPatch.drawSprite();
						}
						else
						{
							gaborPatch.drawSpriteReverse();
						}
					}
					else
					{
						gaborPatch.drawBlankSprite();
					}
					
					// The photosensor steps its own pattern on the same frames as the Gabor
					// pattern, so the two stay aligned.
					if (photosensorPatch.getNextPatternArray() == 1)
					{
						photosensorPatch.show();
					}
					else
					{
						photosensorPatch.hide();
					}
				}
				else
				{
					gaborBg.hide ();

					print("Resting for: " + RESTING_SEC + "s");
					mState = State.REST;
					frameCounter = 0;

					print ("Incrementing gabor patch sprite index...");
					// Moves to the next sprite for the next block and zeroes both components'
					// frame counters before the next stimulation block.
					gaborPatch.incrementSpriteIndex();

					print ("Curr gabor patch frame counter: " + gaborPatch.getFrameCounter());
					
					print ("Resetting gabor patch frame counter...");
					gaborPatch.resetFrameCounter();

					photosensorPatch.resetFrameCounter();

					// After the last sprite the run ends: the patch is blanked, the stop response
					// is sent, and the END case loads the Blank scene on the following frame.
					if (!gaborPatch.hasNextSprite())
					{
						print("Gabor patch has no more sprite!");
						print("Switch to END state!");
						gaborPatch.drawBlankSprite();
						gaborBg.hide ();
						mState = State.END;

						Main.bluetoothSppServer.Call("SendStopStimuliResponse", new object[] {true});
					}
				}
			break;
			case State.REST:
				// With a strict > and a post-increment, counts 0..60 blank the patch, so rest
				// lasts RESTING_SEC*FPS+1 frames and the switch happens on the 62nd frame at the
				// defaults.
				if (frameCounter++ > RESTING_SEC * FPS)
				{
					print("Switch to Stimuli State!");
					mState = State.STIMULATION;
					frameCounter = 0;
				}
				else
				{
					gaborBg.hide ();
					gaborPatch.drawBlankSprite();
				}
			break;
			// The state stays END, so LoadScene is requested on every frame until the scene
			// actually changes.
			case State.END:
				print("Stimuli ended!");
				print("Loading Blank placeholder scene...");
				SceneManager.LoadScene("Blank");
			break;
		}
	}

	/// <summary>
	/// PREPARE is a fixed wait of about three seconds that leads to REST; REST and STIMULATION
	/// alternate; END closes the run.
	/// </summary>
	enum State
	{
		CALIBRATE_INTERPUPIL_DISTANCE, PREPARE, STIMULATION, REST, END
	}

	/// <summary>
	/// Sets an absolute position rather than moving by an offset, so repeated commands do not
	/// accumulate: x = xPos - 6.65, y = yPos, z = 0. GaborFlicker is on this same GameObject, so
	/// this moves this object.
	/// </summary>
	private void TranslateGaborPatchLeft(float xPos, float yPos)
	{
		print(this.gaborPatch.transform.position);
		Vector3 translateTo = new Vector3(xPos + DEFAULT_LEFT_X_POS_OFFSET, yPos, 0);
		this.gaborPatch.transform.position = translateTo;
		print(this.gaborPatch.transform.position);
	}

	/// <summary>
	/// Mirrors the left translation, using a base x of +6.65.
	/// </summary>
	private void TranslateGaborPatchRight(float xPos, float yPos)
	{
		print(this.gaborPatch.transform.position);
		Vector3 translateTo = new Vector3(xPos + DEFAULT_RIGHT_X_POS_OFFSET, yPos, 0);
		this.gaborPatch.transform.position = translateTo;
		print(this.gaborPatch.transform.position);
	}
	
	/// <summary>
	/// Called every frame during calibration. It installs only the normal set for the chosen slot
	/// and calls drawLastSprite, without the flicker pattern.
	/// </summary>
	private void PreviewGaborPatch()
	{
		if (Main.contrastGaborParam.cpd == 0.5f)
		{
			spriteIdxToUse = 0;
		}
		else if (Main.contrastGaborParam.cpd == 1.0f)
		{
			spriteIdxToUse = 1;
		}
		else if (Main.contrastGaborParam.cpd == 2.0f)
		{
			spriteIdxToUse = 2;
		}
		else if (Main.contrastGaborParam.cpd == 4.0f)
		{
			spriteIdxToUse = 3;
		}
		else if (Main.contrastGaborParam.cpd == 8.0f)
		{
			spriteIdxToUse = 4;
		}
		
		gaborPatch.setSprite(gaborSprite[spriteIdxToUse]);
		gaborPatch.drawLastSprite();
	}

	/// <summary>
	/// Runs the stimulus from Moga_Input keys and buttons: digits switch the cpd slot, F1/F2 pick a
	/// side, and Space stops. The same state machine then advances, but END only logs and no scene
	/// is loaded.
	/// </summary>
	private void UpdatePC()
	{
		if (Moga_Input.GetKeyDown (KeyCode.F12) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button1))
		{
			SceneManager.LoadScene ("gabor-calibration");
		}
		
		// Holding LeftShift or controller button 10 turns the digit keys into a static preview.
		// The preview forces END so the state machine stops drawing over it.
		if (Moga_Input.GetKey (KeyCode.LeftShift) || Moga_Input.GetKey (KeyCode.Joystick1Button10))
		{
			// This is an else-if chain, so only the first matching digit previews in a given
			// frame.
			if (Moga_Input.GetKeyDown (KeyCode.Alpha1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button6))
			{
				mState = State.END;
				print ("Preview cpd: 0.5, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[0]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button5))
			{
				mState = State.END;
				print ("Preview cpd: 1.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[1]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha3) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button7))
			{
				mState = State.END;
				print ("Preview cpd: 2.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[2]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha4) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button4))
			{
				mState = State.END;
				print ("Preview cpd: 4.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[3]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha5) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button12))
			{
				mState = State.END;
				print ("Preview cpd: 8.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[4]);
				gaborPatch.drawLastSprite ();
			}
		}
		else
		{
			// These are separate ifs, so if several digits go down on one frame, each one runs and
			// the last one's slot wins.
			if (Moga_Input.GetKeyDown (KeyCode.Alpha1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button6))
			{
				print ("cpd: 0.5");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[0]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[0]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button5))
			{
				print ("cpd: 1.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[1]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[1]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha3) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button7))
			{
				print ("cpd: 2.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[2]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[2]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha4) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button4))
			{
				print ("cpd: 4.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[3]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[3]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha5) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button12))
			{
				print ("cpd: 8.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[4]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[4]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;
			}
		}

		// showLeft and showRight are called on the patch directly and do not go through the
		// translate methods.
		if (Moga_Input.GetKeyDown (KeyCode.F1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button8))
		{
			print ("Left stimuli");
			gaborPatch.showLeft ();
		}
		
		if (Moga_Input.GetKeyDown (KeyCode.F2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button9))
		{
			print ("Right stimuli");
			gaborPatch.showRight ();
		}
		
		// Blanks everything and forces END without advancing the sprite index.
		if (Moga_Input.GetKeyDown (KeyCode.Space) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button0))
		{
			print ("Idle");
			gaborBg.hide ();
			gaborPatch.drawBlankSprite ();
			photosensorPatch.hide ();
			photosensorPatch.resetFrameCounter ();
			mState = State.END;

			jo.Call("SendStopStimuliResponse", new object[] {true});
		}
		
		// Called every frame after all the input checks above.
		jo.Call("ClearInputState");

		// Same state machine as in Update, minus the calibration case; here END only logs.
		switch (mState)
		{
		case State.PREPARE:
			if (frameCounter++ > (3 * FPS))
			{
				frameCounter = 0;
				mState = State.REST;
			}
			break;
		case State.STIMULATION:
			if (frameCounter++ < (STIMULI_SEC * FPS))
			{
				gaborBg.show ();
					
				if (gaborPatch.getNextPatternArray () == 1)
				{
					if (stimuliFrameSequenceIdx++ % 2 == 1)
					{
						gaborPatch.drawSprite ();
					}
					else
					{
						gaborPatch.drawSpriteReverse ();
					}
				}
				else
				{
					gaborPatch.drawBlankSprite ();
				}
					
				if (photosensorPatch.getNextPatternArray () == 1)
				{
					photosensorPatch.show ();
				}
				else
				{
					photosensorPatch.hide ();
				}
			}
			else
			{
				gaborBg.hide ();

				print ("Resting for: " + RESTING_SEC + "s");
				mState = State.REST;
				frameCounter = 0;

				print ("Incrementing gabor patch sprite index...");
				gaborPatch.incrementSpriteIndex ();

				print ("Curr gabor patch frame counter: " + gaborPatch.getFrameCounter ());
					
				print ("Resetting gabor patch frame counter...");
				gaborPatch.resetFrameCounter ();
					
				photosensorPatch.resetFrameCounter ();
					
				if (!gaborPatch.hasNextSprite ())
				{
					print ("Gabor patch has no more sprite!");
					print ("Switch to END state!");
					gaborPatch.drawBlankSprite ();
					gaborBg.hide ();
					mState = State.END;

					jo.Call("SendStopStimuliResponse", new object[] {true});
				}
			}
			break;
		case State.REST:
			if (frameCounter++ > RESTING_SEC * FPS)
			{
				print ("Switch to Stimuli State!");
				mState = State.STIMULATION;
				frameCounter = 0;
			}
			else
			{
				gaborBg.hide ();
				gaborPatch.drawBlankSprite ();
			}
			break;
		case State.END:
			print ("Stimuli ended!");
			break;
		}
	}

	/// <summary>
	/// Same as UpdatePC, except that each cpd, side and stop check also accepts a remote flag read
	/// by a Java call, and each cpd start sends a start response. Because || short-circuits, a
	/// remote flag is read only when neither of its keys is down.
	/// </summary>
	private void UpdateAndroid()
	{
		if (Moga_Input.GetKeyDown (KeyCode.F12) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button1))
		{
			SceneManager.LoadScene ("gabor-calibration");
		}
		
		if (Moga_Input.GetKey (KeyCode.LeftShift) || Moga_Input.GetKey (KeyCode.Joystick1Button10))
		{
			if (Moga_Input.GetKeyDown (KeyCode.Alpha1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button6))
			{
				mState = State.END;
				print ("Preview cpd: 0.5, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[0]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button5))
			{
				mState = State.END;
				print ("Preview cpd: 1.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[1]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha3) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button7))
			{
				mState = State.END;
				print ("Preview cpd: 2.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[2]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha4) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button4))
			{
				mState = State.END;
				print ("Preview cpd: 4.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[3]);
				gaborPatch.drawLastSprite ();
			}
			else if (Moga_Input.GetKeyDown (KeyCode.Alpha5) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button12))
			{
				mState = State.END;
				print ("Preview cpd: 8.0, contrast: 96%");
				gaborPatch.setSprite (gaborSprite[4]);
				gaborPatch.drawLastSprite ();
			}
		}
		else
		{
			if (Moga_Input.GetKeyDown (KeyCode.Alpha1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button6) || jo.Call<bool>("GetInputStartStimuli_Cpd0_5"))
			{
				print ("cpd: 0.5");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[0]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[0]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;

				// Sent once for each cpd branch that fires, after the state has been reset.
				jo.Call("SendStartStimuliResponse", new object[] {true});
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button5) || jo.Call<bool>("GetInputStartStimuli_Cpd1_0"))
			{
				print ("cpd: 1.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[1]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[1]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;

				jo.Call("SendStartStimuliResponse", new object[] {true});
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha3) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button7) || jo.Call<bool>("GetInputStartStimuli_Cpd2_0"))
			{
				print ("cpd: 2.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[2]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[2]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;

				jo.Call("SendStartStimuliResponse", new object[] {true});
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha4) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button4) || jo.Call<bool>("GetInputStartStimuli_Cpd4_0"))
			{
				print ("cpd: 4.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[3]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[3]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;

				jo.Call("SendStartStimuliResponse", new object[] {true});
			}
			if (Moga_Input.GetKeyDown (KeyCode.Alpha5) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button12) || jo.Call<bool>("GetInputStartStimuli_Cpd8_0"))
			{
				print ("cpd: 8.0");
				gaborPatch.reset ();
				gaborPatch.setSprite (gaborSprite[4]);
				gaborPatch.setSpriteReverse (gaborSpriteReverse[4]);
				gaborPatch.drawBlankSprite ();
				gaborBg.hide ();
				photosensorPatch.hide ();
				photosensorPatch.resetFrameCounter ();
				frameCounter = 0;
				mState = State.REST;

				jo.Call("SendStartStimuliResponse", new object[] {true});
			}
		}
		
		if (Moga_Input.GetKeyDown (KeyCode.F1) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button8) || jo.Call<bool>("GetInputStartStimuli_Dir_Left"))
		{
			print ("Left stimuli");
			gaborPatch.showLeft ();
		}
		
		if (Moga_Input.GetKeyDown (KeyCode.F2) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button9) || jo.Call<bool>("GetInputStartStimuli_Dir_Right"))
		{
			print ("Right stimuli");
			gaborPatch.showRight ();
		}
		
		if (Moga_Input.GetKeyDown (KeyCode.Space) || Moga_Input.GetKeyDown (KeyCode.Joystick1Button0) || jo.Call<bool>("GetInputStopStimuli"))
		{
			print ("Idle");
			gaborBg.hide ();
			gaborPatch.drawBlankSprite ();
			photosensorPatch.hide ();
			photosensorPatch.resetFrameCounter ();
			mState = State.END;

			jo.Call("SendStopStimuliResponse", new object[] {true});
		}
		
		// Called only after every flag above has been checked in this frame.
		jo.Call("ClearInputState");

		switch (mState)
		{
		case State.PREPARE:
			if (frameCounter++ > (3 * FPS))
			{
				frameCounter = 0;
				mState = State.REST;
			}
			break;
		case State.STIMULATION:
			if (frameCounter++ < (STIMULI_SEC * FPS))
			{
				gaborBg.show ();
					
				if (gaborPatch.getNextPatternArray () == 1)
				{
					if (stimuliFrameSequenceIdx++ % 2 == 1)
					{
						gaborPatch.drawSprite ();
					}
					else
					{
						gaborPatch.drawSpriteReverse ();
					}
				}
				else
				{
					gaborPatch.drawBlankSprite ();
				}
					
				if (photosensorPatch.getNextPatternArray () == 1)
				{
					photosensorPatch.show ();
				}
				else
				{
					photosensorPatch.hide ();
				}
			}
			else
			{
				gaborBg.hide ();

				print ("Resting for: " + RESTING_SEC + "s");
				mState = State.REST;
				frameCounter = 0;

				print ("Incrementing gabor patch sprite index...");
				gaborPatch.incrementSpriteIndex ();

				print ("Curr gabor patch frame counter: " + gaborPatch.getFrameCounter ());
					
				print ("Resetting gabor patch frame counter...");
				gaborPatch.resetFrameCounter ();
					
				photosensorPatch.resetFrameCounter ();
					
				if (!gaborPatch.hasNextSprite ())
				{
					print ("Gabor patch has no more sprite!");
					print ("Switch to END state!");
					gaborPatch.drawBlankSprite ();
					gaborBg.hide ();
					mState = State.END;

					jo.Call("SendStopStimuliResponse", new object[] {true});
				}
			}
			break;
		case State.REST:
			// Same timing as the REST case in Update: 61 blank frames, then the switch on the 62nd
			// at the defaults.
			if (frameCounter++ > RESTING_SEC * FPS)
			{
				print ("Switch to Stimuli State!");
				mState = State.STIMULATION;
				frameCounter = 0;
			}
			else
			{
				gaborBg.hide ();
				gaborPatch.drawBlankSprite ();
			}
			break;
		case State.END:
			print ("Stimuli ended!");
			break;
		}
	}
	
	private void Update2()
	{
	}

	/// <summary>
	/// Nudges this object 0.0001 units along x on each call and logs the new position.
	/// </summary>
	private void transformX()
	{
		Vector3 move = new Vector3(0.0001f, 0, 0);
		this.gameObject.transform.position += move;
		print("curr x: " + this.gameObject.transform.position);
	}
}
