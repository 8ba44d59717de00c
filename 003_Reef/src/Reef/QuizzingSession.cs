/*
 * Session tied to a ReefQuiz: assigning a quiz also copies the quiz's name into the session's
 * Name.
 */
using System;

namespace Reef
{
    public class QuizzingSession : ReefSession
    {
        private ReefQuiz quiz;
        public ReefQuiz Quiz {
            get { return quiz; }
            set {
                quiz = value;
                // A null quiz leaves the earlier Name in place. The two-argument constructor sets
                // Identifier first and then assigns the quiz.
                if (quiz != null)
                {
                    this.Name = quiz.Name;
                }
            }
        }

        public QuizzingSession(Guid id)
        {
            this.Identifier = id;
        }
        
        public QuizzingSession(ReefQuiz quiz, Guid id) : this(id)
        {
            this.Quiz = quiz;
        }
        
    }
}
