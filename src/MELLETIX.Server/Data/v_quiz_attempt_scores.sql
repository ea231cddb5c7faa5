-- One row per quiz attempt. A question scores its points when every response to it is correct;
-- passing_score is a percentage, as the grader (CourseCompletionController.Grade) reads it.
DROP VIEW IF EXISTS v_quiz_attempt_scores;
CREATE VIEW v_quiz_attempt_scores AS
SELECT qa.id,
       qa.quiz_id,
       qa.tenant_id,
       q.name AS quiz_name,
       u.full_name,
       c.name AS course_name,
       qa.response_datetime_utc,
       COALESCE(s.attempt_score, 0) AS attempt_score,
       COALESCE(s.possible_score, 0) AS possible_score,
       CASE WHEN s.possible_score > 0 THEN s.attempt_score * 100.0 / s.possible_score END AS user_grade,
       q.passing_score,
       CASE WHEN COALESCE(s.attempt_score, 0) * 100.0 >= COALESCE(CAST(q.passing_score AS REAL), 0) * COALESCE(s.possible_score, 0) THEN 1 ELSE 0 END AS user_passed
FROM quiz_attempts qa
JOIN quizzes q ON q.id = qa.quiz_id
LEFT JOIN courses c ON c.id = q.course_id
LEFT JOIN users u ON u.id = qa.user_id
LEFT JOIN (SELECT quiz_attempt_id,
                  SUM(point_value) AS possible_score,
                  SUM(CASE WHEN all_correct = 1 THEN point_value ELSE 0 END) AS attempt_score
           FROM (SELECT r.quiz_attempt_id, qq.point_value, MIN(r.correct) AS all_correct
                 FROM quiz_attempt_responses r
                 JOIN quiz_questions qq ON qq.id = r.quiz_question_id
                 GROUP BY r.quiz_attempt_id, r.quiz_question_id, qq.point_value)
           GROUP BY quiz_attempt_id) s ON s.quiz_attempt_id = qa.id;
