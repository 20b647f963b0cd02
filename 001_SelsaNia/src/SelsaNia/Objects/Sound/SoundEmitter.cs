/*
 * A scene object plays a named cue from a sound bank as positioned 3D audio, mapping its 2D global
 * position to (X, 0, Y) on every Update. It offers two playback paths. The Cue property lazily
 * fetches one cue, or a fresh one on every read when CreateNew is set; Update keeps it positioned
 * and can detach the emitter once it stops. Play instead starts either one cue against the
 * averaged listener or one cue per active listener, and Update keeps those positioned only while
 * no Cue-property cue exists. Removal from the scene stops only the Cue-property cue.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using SelsaNia.Objects;
using System.Xml.Schema;
using System.Collections.Generic;
namespace SelsaNia.Objects.Sound
{
    public class SoundEmitter : TransformObject
    {
        private AudioEmitter m_emitter = new AudioEmitter( );
        public AudioEmitter Emitter { get { return m_emitter; } }

        private Cue m_cue = null;
        public Cue Cue 
        { 
            get 
            {
                // With CreateNew set, every read fetches a new cue and overwrites the field. Only
                // the latest cue is then tracked by Update and RemovedFromScene.
                if ( m_cue == null || m_createNew )
                {
                    m_cue = Manager.Sound.GetCue( m_soundBankName, m_cueName );
                    // Positioning is applied before the cue is returned, so a caller can play it
                    // straight away with 3D placement already set.
                    m_cue.Apply3D( Manager.Sound.GetAverageListener(), m_emitter );
                }
                return m_cue;
            } 
        }

        private string m_soundBankName = "";
        private string m_cueName = "";

        private bool m_createNew = false;
        public bool CreateNew { get { return m_createNew; } set { m_createNew = value; } }
        private bool m_removeWhenDone = false;
        public bool RemoveWhenDone { get { return m_removeWhenDone; } set { m_removeWhenDone = value; } }

        private List<Cue> m_playingCues = new List<Cue>( );
        private bool m_playingAverage = false;

        public SoundEmitter(string soundBankName, string cueName, bool createNew)
        {
            m_soundBankName = soundBankName;
            m_cueName = cueName;
            m_createNew = createNew;
        }

        /// <summary>
        /// Stops only the cue obtained through Cue, with its authored stop behaviour, and releases
        /// it. Base removal runs afterwards.
        /// </summary>
        protected override void RemovedFromScene( )
        {
            if(m_cue!=null)
            {
                if ( m_cue.IsPlaying || m_cue.IsPaused )
                        m_cue.Stop( AudioStopOptions.AsAuthored );
               m_cue = null;
            }
            
            base.RemovedFromScene( );
            
        }

        public override void Update(float deltaTime)
        {
            base.Update( deltaTime );
            // The 2D Y axis becomes the 3D Z axis; for example, a global position (3, 5) gives an
            // emitter at (3, 0, 5).
            m_emitter.Position = new Vector3( GlobalPosition.X, 0, GlobalPosition.Y );

            if(m_cue!=null)
            {
                m_cue.Apply3D( Manager.Sound.GetAverageListener( ), m_emitter );
                
                // With RemoveWhenDone set, the emitter detaches itself from its parent on the
                // first Update after the cue stops.
                if(m_cue.IsStopped && m_removeWhenDone)
                {
                    Parent.RemoveChild( this );
                }
            }
            else
            {
                if(m_playingCues.Count>0)
                {
                    // The averaged listener is fetched lazily, at most once per Update, and shared
                    // by all cues.
                    AudioListener avg = null;
                    for(int j = 0;j<m_playingCues.Count;j++)
                    {
                        //Update emission sound passed to cues
                        if ( m_playingAverage )
                        {
                            if ( avg == null )
                            {
                                avg = Manager.Sound.GetAverageListener( );
                            }
                            m_playingCues[ j ].Apply3D( avg, m_emitter );
                        }
                        else
                        {
                            // Cue j is paired with listener j by index. If fewer listeners are
                            // active now than when Play ran, the extra cues are not repositioned.
                            if ( Manager.Sound.ActiveListeners.Count > j )
                            {
                                m_playingCues[ j ].Apply3D( Manager.Sound.ActiveListeners[ j ].Listener, m_emitter );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With average true, one cue is positioned for the averaged listener. Otherwise one cue is
        /// started per active listener, and none if there are no listeners. The previous list is
        /// cleared without stopping the cues it held.
        /// </summary>
        public void Play(bool average, bool distanceVariable)
        {
            m_playingCues.Clear( );
            
            Cue cue = null;
            m_playingAverage = average;
            AudioListener avg;
            if(average)
            {                
                avg = Manager.Sound.GetAverageListener( );
                 cue = Manager.Sound.GetCue( m_soundBankName, m_cueName );

                 cue.Apply3D( avg, m_emitter );
                 // "Distance" receives the squared distance in the ground plane. For example, a
                 // listener at (0, y, 0) and an emitter at (3, 4) give 25.
                 cue.SetVariable( "Distance", ( new Vector2(avg.Position.X,avg.Position.Z) - GlobalPosition ).LengthSquared( ) );
                m_playingCues.Add( cue );
                cue.Play();
            }
            else
            {
                for ( int i = 0; i < Manager.Sound.ActiveListeners.Count; i++ )
                {
                    cue = Manager.Sound.GetCue( m_soundBankName, m_cueName );

                    cue.Apply3D( Manager.Sound.ActiveListeners[i].Listener, m_emitter );
                    // Here the listener's 2D GlobalPosition is used directly, giving the same
                    // squared-distance measure as in the averaged branch.
                    cue.SetVariable( "Distance", ( Manager.Sound.ActiveListeners[ i ].GlobalPosition - GlobalPosition ).LengthSquared( ) );
                    m_playingCues.Add( cue );
                    cue.Play();
                }
            }
        }


    }
}
